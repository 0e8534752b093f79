// Stands in for the Android head project's IImage service.
using System;
using System.IO;
using BeldaRen.Interfaces;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// The PDF report's images are files in the Assets folder beside the program (where the
    /// Android assets stand in this build), read with ImageSharp.
    /// </summary>
    public class ImageService : IImage
    {
        public string Prefix => Path.Combine(AppContext.BaseDirectory, "Assets") + Path.DirectorySeparatorChar;

        public bool Extension => true;

        public ImageSource Implementation { get; } = new ImageSharpImageSource();
    }
}
