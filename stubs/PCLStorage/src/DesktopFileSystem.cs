// Stands in for PCLStorage's desktop file system: local storage is the app's data folder.
using System;
using System.IO;

namespace PCLStorage
{
    public class DesktopFileSystem : IFileSystem
    {
        /// <summary>
        /// The app's data folder: BELDAREN_DATA, else BeldaRen under the user's local application data folder.
        /// </summary>
        public IFolder LocalStorage
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("BELDAREN_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeldaRen");
                }

                Directory.CreateDirectory(path);
                return new FileSystemFolder(path);
            }
        }
    }
}
