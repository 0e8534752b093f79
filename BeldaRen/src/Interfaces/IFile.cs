using System.Threading.Tasks;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// Where the app may save a file of the given name; null or empty when access is not granted.
    /// </summary>
    public interface IFile
    {
        Task<string> GetLocalPath(string fileName);
    }
}
