// Stands in for PCLStorage's FileSystem: the device's file system service.
namespace PCLStorage
{
    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DesktopFileSystem();
    }
}
