// Stands in for the Android platform API (Android.OS.Environment).
namespace Android.OS
{
    /// <summary>
    /// The device's storage locations.
    /// </summary>
    public static partial class Environment
    {
        /// <summary>
        /// The shared external storage folder. Android names it in the EXTERNAL_STORAGE
        /// environment variable; where that is not set, the user's home folder is used.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
                if (string.IsNullOrEmpty(path))
                {
                    path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                }
                return new Java.IO.File(path);
            }
        }
    }
}
