// Stands in for the Android platform API (Java.IO.File).
namespace Java.IO
{
    /// <summary>
    /// A path in the file system.
    /// </summary>
    public partial class File
    {
        private readonly string path;

        public File(string pathname)
        {
            path = pathname;
        }

        /// <summary>
        /// The path made absolute against the current folder.
        /// </summary>
        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(path); }
        }
    }
}
