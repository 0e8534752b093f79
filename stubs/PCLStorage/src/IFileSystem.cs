// Stands in for PCLStorage's IFileSystem: the folders the app may store files in.
namespace PCLStorage
{
    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }
}
