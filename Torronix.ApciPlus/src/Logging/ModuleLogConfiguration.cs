namespace Torronix.ApciPlus.Logging
{
    using System;
    using System.IO;

    /// <summary>
    /// Module wide log configuration base class
    /// </summary>
    public abstract class ModuleLogConfiguration
    {
        /// <summary>
        /// Protected so that only the file and stream configurations below can be created.
        /// </summary>
        protected ModuleLogConfiguration()
        {
        }
    }

    /// <summary>
    /// Module wide log file configuration.
    /// </summary>
    public class ModuleLogFileConfiguration : ModuleLogConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLogFileConfiguration"/> class with the default file name.
        /// </summary>       
        public ModuleLogFileConfiguration() 
            : this(false)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLogFileConfiguration"/> class with an append to file indicator.
        /// </summary>       
        public ModuleLogFileConfiguration(bool appendToFile)
            : this(DefaultFileName, appendToFile)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLogFileConfiguration"/> class with a file name and an append to file indicator.
        /// </summary>       
        public ModuleLogFileConfiguration(string fileName, bool appendToFile)
        {
            // No check is made here; a null or invalid path shows up only when the file is used.
            this.FileName = fileName;
            this.AppendToFileAtStartup = appendToFile;
            this.CreateNewFileAtFlush = false;
            // The append constructor always disables per-flush files and automatic flushing.
            this.AutomaticFlushWhenMemoryFull = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLogFileConfiguration"/> class with a file name and flush options.
        /// </summary>       
        public ModuleLogFileConfiguration(string fileName, bool createNewFileAtFlush, bool automaticFlushWhenMemoryFull)
        {
            this.FileName = fileName;
            // Creating a new file on each flush and appending at startup cannot both be requested;
            // this constructor always starts without appending.
            this.AppendToFileAtStartup = false;
            this.CreateNewFileAtFlush = createNewFileAtFlush;
            this.AutomaticFlushWhenMemoryFull = automaticFlushWhenMemoryFull;
        }

        /// <summary>
        /// Gets the default file name used for ApciPlus.log
        /// </summary>
        public static string DefaultFileName
        {
            get {
                // Read on every access from Android external storage, so the path follows the
                // device and can change if storage changes.
                return Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "ApciPlus.log");  
            }
        }

        /// <summary>
        /// Gets the file name
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets a value indicating if the log shall be appended to the log file at first flush.
        /// </summary>
        /// <remarks>
        /// <value>If false, a new log file is created.</value>
        /// <value>If true, the log is appended to existing log file.</value>
        /// </remarks>
        public bool AppendToFileAtStartup { get; private set; }

        /// <summary>
        /// Gets a flag indicating if a new file shall be created for each flush or if one file shall be reused.
        /// </summary>
        public bool CreateNewFileAtFlush { get; private set; }

        /// <summary>
        /// Gets a flag indicating if a automatic flushing shall take place when module is getting low on memory.
        /// </summary>
        public bool AutomaticFlushWhenMemoryFull { get; private set; }
    }

    /// <summary>
    /// Module wide log stream configuration.
    /// </summary>
    public class ModuleLogStreamConfiguration : ModuleLogConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLogStreamConfiguration"/> class with a stream.
        /// </summary>       
        public ModuleLogStreamConfiguration(Stream stream)
        {
            // The stream is stored as given and is not opened or disposed here.
            this.Stream = stream;
        }

        /// <summary>
        /// Gets the stream.
        /// </summary>
        public Stream Stream { get; private set; }
    }
}
