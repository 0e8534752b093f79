// Stands in for the Android platform API (Android.Content.Res.AssetManager).
using System;
using System.IO;

namespace Android.Content.Res
{
    /// <summary>
    /// Reads the application's assets, which on this host lie in the "Assets" folder beside the
    /// running program.
    /// </summary>
    public partial class AssetManager
    {
        private readonly string root = Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>
        /// Opens the asset at the given path, relative to the assets root, for reading. A missing
        /// asset throws FileNotFoundException, as on the device.
        /// </summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(root, fileName));
        }
    }
}
