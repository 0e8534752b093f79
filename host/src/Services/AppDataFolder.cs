// Stands in for the Android app's private files folder (Context.FilesDir).
using System;
using System.IO;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// The app's data folder: BELDAREN_DATA, else BeldaRen under the user's local application data
    /// folder, the same folder that Preferences and PCLStorage use.
    /// </summary>
    public static class AppDataFolder
    {
        public static string Path
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("BELDAREN_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeldaRen");
                }

                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// The text of the named file in the data folder, or null when there is no such file.
        /// </summary>
        public static string Read(string fileName)
        {
            var path = System.IO.Path.Combine(Path, fileName);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void Write(string fileName, string text)
        {
            File.WriteAllText(System.IO.Path.Combine(Path, fileName), text ?? string.Empty);
        }
    }
}
