using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Fonts;

namespace BeldaRen.PdfReport
{
    /// <summary>
    /// Finds the font files of the report among the fonts installed on the device. A face is
    /// known by its file name, "Family-Style.ttf" (e.g. "OpenSans-Bold.ttf", "DejaVuSans.ttf"). A
    /// family that is not installed is replaced by the first installed one of DefaultFamilies; a
    /// style that is missing is simulated from the regular face.
    /// </summary>
    public class GenericFontResolver : IFontResolver
    {
        private static readonly string[] FontFolders =
        {
            "/system/fonts",
            "/usr/share/fonts",
            "/usr/local/share/fonts",
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
        };

        private static readonly string[] DefaultFamilies = { "OpenSans", "Roboto", "DejaVuSans" };

        /// <summary>
        /// Font files by family name (lower case, without spaces), then by style ("", "bold",
        /// "italic", "bolditalic").
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> faces = new Dictionary<string, Dictionary<string, string>>();

        public GenericFontResolver()
        {
            foreach (var folder in FontFolders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)))
            {
                foreach (var file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                {
                    var name = Path.GetFileNameWithoutExtension(file).Split('-');
                    var style = StyleOf(name.Length > 1 ? name[1] : string.Empty);
                    if (style == null)
                    {
                        continue;
                    }

                    var family = Key(name[0]);
                    if (!faces.TryGetValue(family, out var styles))
                    {
                        faces[family] = styles = new Dictionary<string, string>();
                    }

                    if (!styles.ContainsKey(style))
                    {
                        styles[style] = file;
                    }
                }
            }
        }

        public string DefaultFontName
        {
            get { return DefaultFamilies.FirstOrDefault(f => faces.ContainsKey(Key(f))); }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (!faces.TryGetValue(Key(familyName), out var styles))
            {
                var fallback = DefaultFontName;
                if (fallback == null)
                {
                    return null;
                }

                styles = faces[Key(fallback)];
            }

            var wanted = (isBold ? "bold" : string.Empty) + (isItalic ? "italic" : string.Empty);
            if (styles.TryGetValue(wanted, out var face))
            {
                return new FontResolverInfo(face);
            }

            if (isBold && styles.TryGetValue("bold", out face))
            {
                return new FontResolverInfo(face, false, isItalic);
            }

            if (isItalic && styles.TryGetValue("italic", out face))
            {
                return new FontResolverInfo(face, isBold, false);
            }

            if (styles.TryGetValue(string.Empty, out face))
            {
                return new FontResolverInfo(face, isBold, isItalic);
            }

            return new FontResolverInfo(styles.Values.First(), isBold, isItalic);
        }

        /// <summary>
        /// faceName is the path of the font file that ResolveTypeface chose.
        /// </summary>
        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }

        private static string Key(string familyName)
        {
            return familyName.Replace(" ", string.Empty).ToLowerInvariant();
        }

        private static string StyleOf(string styleName)
        {
            switch (styleName.ToLowerInvariant())
            {
                case "":
                case "regular":
                case "book":
                    return string.Empty;
                case "bold":
                    return "bold";
                case "italic":
                case "oblique":
                    return "italic";
                case "bolditalic":
                case "boldoblique":
                    return "bolditalic";
                default:
                    return null;
            }
        }
    }
}
