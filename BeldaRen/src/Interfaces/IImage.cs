using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// How the platform gives images to the PDF report: the path prefix of the app's images,
    /// whether file names keep their extension, and the image source MigraDoc reads them with.
    /// </summary>
    public interface IImage
    {
        string Prefix { get; }
        bool Extension { get; }
        ImageSource Implementation { get; }
    }
}
