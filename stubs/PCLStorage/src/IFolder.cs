// Stands in for PCLStorage's IFolder: a folder on the device.
namespace PCLStorage
{
    public interface IFolder
    {
        string Path { get; }
    }
}
