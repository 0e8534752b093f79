/*
 * Configures logging to a file, with optional size-based rolling. The constructors chain together.
 * Those without a file name fall back to DefaultFileName. Those that take a size and a backup
 * count also set UseFileRolling to true. Any other constructor leaves rolling off, with a size and
 * count of zero. ConfigFactory.GetFileAppender reads these internal values to choose between a
 * rolling and a plain log4net file appender.
 */
using System;
using System.IO;
using Android.OS;
using Android.App;

namespace Torronix.ApciPlus.Logging
{
    public class ApplicationLogFileConfiguration : ApplicationLogConfiguration
    {
        public ApplicationLogFileConfiguration(LogCategory categories)
            : this(categories, DefaultFileName)
        {
        }
        /// <summary>
        /// The chained call sets the file name first; this body then turns rolling on and stores
        /// the limits.
        /// </summary>
        public ApplicationLogFileConfiguration(LogCategory categories, long maxFileSize, int maxSizeRollBackups)
            : this(categories, DefaultFileName)
        {
            UseFileRolling = true;
            MaxFileSize = maxFileSize;
            MaxSizeRollBackups = maxSizeRollBackups;
        }
        public ApplicationLogFileConfiguration(LogCategory categories, string fileName)
            : base(categories)
        {
            FileName = fileName;
        }
        public ApplicationLogFileConfiguration(LogCategory categories, string fileName, long maxFileSize, int maxSizeRollBackups)
            : this(categories, fileName)
        {
            UseFileRolling = true;
            MaxFileSize = maxFileSize;
            MaxSizeRollBackups = maxSizeRollBackups;
        }
        /// <summary>
        /// This overload and the next are the only ones that pass a custom application logger name
        /// to the base class. The others use "APP".
        /// </summary>
        public ApplicationLogFileConfiguration(LogCategory categories, string fileName, string applicationLoggerName)
            : base(categories, applicationLoggerName)
        {
            FileName = fileName;
        }

        public ApplicationLogFileConfiguration(LogCategory categories, string fileName, string applicationLoggerName, long maxFileSize, int maxSizeRollBackups)
            : this(categories, fileName, applicationLoggerName)
        {
            UseFileRolling = true;
            MaxFileSize = maxFileSize;
            MaxSizeRollBackups = maxSizeRollBackups;
        }
        /// <summary>
        /// Evaluated on each read from Android's external storage directory, so the path reflects
        /// that directory at the time it is read, e.g. "&lt;storage root&gt;/ApciPlus.log".
        /// </summary>
        public static string DefaultFileName
        {
            get {
                return Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "ApciPlus.log");
            }
        }
        public string FileName { get; private set; }
        /// <summary>
        /// These stay false and zero unless a rolling constructor ran. GetFileAppender only writes
        /// the size, backup and style elements when this is true.
        /// </summary>
        internal bool UseFileRolling { get; private set; }
        internal long MaxFileSize { get; private set; }
        internal int MaxSizeRollBackups { get; private set; }
    }
}
