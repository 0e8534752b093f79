// Stands in for the Android head project's IFile service.
using System.IO;
using System.Threading.Tasks;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Files the app saves for the user (the PDF reports) go to the Documents folder inside the
    /// app's data folder; writing there needs no permission.
    /// </summary>
    public class FileService : IFile
    {
        public Task<string> GetLocalPath(string fileName)
        {
            var folder = Path.Combine(AppDataFolder.Path, "Documents");
            Directory.CreateDirectory(folder);
            return Task.FromResult(Path.Combine(folder, fileName));
        }
    }
}
