// Stands in for PCLStorage's FileSystemFolder: a folder at a path on disk.
namespace PCLStorage
{
    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
