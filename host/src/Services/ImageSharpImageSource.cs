// Stands in for the platform image source that MigraDoc draws report images with (PdfSharpCore's ImageSharp image source).
using System;
using System.IO;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Loads images with ImageSharp and gives MigraDoc their size and their JPEG or bitmap bytes;
    /// PNG images keep their transparency.
    /// </summary>
    public class ImageSharpImageSource : ImageSource
    {
        /// <summary>
        /// Opening the file is left to the delegate, so FromStreamImpl opens it and closes it again
        /// as soon as the image is decoded.
        /// </summary>
        protected override IImageSource FromFileImpl(string path, int? quality = 75)
        {
            return FromStreamImpl(path, () => File.OpenRead(path), quality);
        }

        protected override IImageSource FromBinaryImpl(string name, Func<byte[]> imageSource, int? quality = 75)
        {
            // The byte array is fetched only when FromStreamImpl opens the stream, and the
            // MemoryStream wrapper lets one loading path serve files, bytes and streams alike.
            return FromStreamImpl(name, () => new MemoryStream(imageSource()), quality);
        }

        protected override IImageSource FromStreamImpl(string name, Func<Stream> imageStream, int? quality = 75)
        {
            // The stream is disposed once decoding ends, but the decoded pixels stay in memory in
            // the returned LoadedImage.
            using (var stream = imageStream())
            {
                // ImageSharp detects the format from the content, not from the name, so a PNG
                // saved under a .jpg name still counts as PNG.
                var image = Image.Load<Rgba32>(stream, out IImageFormat format);
                // A null quality falls back to 75, and every PNG is flagged transparent, even one
                // with no transparent pixels.
                return new LoadedImage(name, image, quality ?? 75, format is PngFormat);
            }
        }

        class LoadedImage : IImageSource
        {
            readonly Image<Rgba32> image;
            readonly int quality;

            public LoadedImage(string name, Image<Rgba32> image, int quality, bool transparent)
            {
                Name = name;
                this.image = image;
                this.quality = quality;
                Transparent = transparent;
            }

            public int Width => image.Width;

            public int Height => image.Height;

            public string Name { get; }

            public bool Transparent { get; }

            public void SaveAsJpeg(MemoryStream ms)
            {
                // The encoder's quality of 1 to 100 trades file size against detail, and JPEG
                // drops any alpha channel.
                image.SaveAsJpeg(ms, new JpegEncoder { Quality = quality });
            }

            public void SaveAsPdfBitmap(MemoryStream ms)
            {
                // The 32-bit bitmap carries the alpha channel, so the transparency a PNG was
                // flagged for survives into the PDF.
                image.SaveAsBmp(ms, new BmpEncoder { BitsPerPixel = BmpBitsPerPixel.Pixel32 });
            }
        }
    }
}
