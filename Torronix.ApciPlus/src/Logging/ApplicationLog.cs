/*
 * Manages the application log as one default logger plus per-connection loggers, kept in a
 * dictionary keyed by connection. Each Start overload checks categories, stores a configuration
 * and calls Configure. Configure rebuilds a whole XML logging setup from ConfigFactory: the
 * default appender, a root logger when Error is logged, and per-category loggers for the default
 * log and for every connection that has an adapter. The dictionary is also the lock for all of
 * this state. Monitor locks are reentrant, so Start and InformNewConnection can call Configure
 * while they hold it. The Write overloads pick a logger per connection and log at Info.
 */
namespace Torronix.ApciPlus.Logging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using Torronix.ApciPlus.Communication;

    /// <summary>
    /// The APCIPlus Application Log
    /// </summary>
    public class ApplicationLog
    {
        /// <summary>
        /// Name of the default appender. GetAppenderName adds adapter and protocol to it for
        /// connection appenders, and loggers list it directly only when the root logger does not
        /// carry it.
        /// </summary>
        internal const string AppenderName = "ApplicationLogAppender";
        /// <summary>
        /// Used only for the root logger in EvaluateRoot; every category logger is created at
        /// InfoLevel.
        /// </summary>
        internal const string ErrorLevel = "ERROR";
        internal const string InfoLevel = "INFO";

        /// <summary>
        /// Per-connection log state. A child registered through Start(parent, child) maps to its
        /// parent's pair, so several keys may share one entry. Entries added by InformNewConnection
        /// start with a null configuration.
        /// </summary>
        private Dictionary<IConnection, PairOfLogAndConfig> connectionBasedLogs = new Dictionary<IConnection, PairOfLogAndConfig>();
        /// <summary>
        /// Holds the logger behind ApplicationLogger and the configuration set by the default Start
        /// overloads. The configuration is null until Start and becomes null again after Stop.
        /// </summary>
        private PairOfLogAndConfig defaultLog = new PairOfLogAndConfig();

        internal ApplicationLog()
        {
            // No configuration exists yet, so GetApplicationLoggerName yields "APP" here.
            // Configure replaces this logger once a configured name is available.
            this.defaultLog.Log = LogManager.GetLogger(GetApplicationLoggerName());
            this.TruncateTransferDataRequests = true;
        }

        /// <summary>
        /// Gets the <see cref="ApplicationLogConfiguration"/> used. This <see cref="ApplicationLogConfiguration"/> instance is used
        /// to configure the application logging. The configuration may change while logging.
        /// </summary>
        /// <value>An <see cref="ApplicationLogConfiguration"/> instance or <c>null</c> if logging is not enabled. </value>
        public ApplicationLogConfiguration Configuration
        {
            get { return defaultLog.Configuration; }
        }

        /// <summary>
        /// Gets or sets a value that determines if the <see cref="TransferDataRequest"/> and <see cref="TransferDataResponse"/> shall
        /// be truncated. The transfer data can be long (sometimes thousands of bytes) and typically adds to the confusion when analyzing the log.
        /// The default is to truncate these
        /// </summary>
        public bool TruncateTransferDataRequests
        {
            get;
            set;
        }

        /// <summary>
        /// When the default does not log Error, any combination passes. Otherwise, each of
        /// Communication, SwdlStatistics and Application that the connection logs must also be
        /// logged by the default. Example: default Error|Application with connection Communication
        /// fails at the first check, while default Error|Communication with connection
        /// Communication passes. No other flags are compared.
        /// </summary>
        private static bool VerifyCategoryCompatibility(LogCategory defaultLog, LogCategory connectionLog)
        {
            if ((defaultLog & LogCategory.Error) == 0)
            {
                return true;
            }
            if ((connectionLog & LogCategory.Communication) != 0 && (defaultLog & LogCategory.Communication) == 0)
            {
                return false;
            }
            if ((connectionLog & LogCategory.SwdlStatistics) != 0 && (defaultLog & LogCategory.SwdlStatistics) == 0)
            {
                return false;
            }
            if ((connectionLog & LogCategory.Application) != 0 && (defaultLog & LogCategory.Application) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks a proposed default category set against every connection entry that has a
        /// configuration, skipping entries whose configuration is null. It returns false at the
        /// first conflict.
        /// </summary>
        private bool VerifyCompatibilityForNewDefault(LogCategory defaultLog)
        {
            lock (connectionBasedLogs)
            {
                foreach (var log in this.connectionBasedLogs)
                {
                    if (log.Value.Configuration != null)
                    {
                        if (!VerifyCategoryCompatibility(defaultLog, log.Value.Configuration.Categories))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Throws instead of returning false when the connection asks for Error or Api. With no
        /// default configuration yet, any other set is accepted; connections are checked again when
        /// a new default is started.
        /// </summary>
        private bool VerifyCompatibilityForNewConnection(LogCategory connectionLog)
        {
            if ((connectionLog & LogCategory.Error) != 0 || (connectionLog & LogCategory.Api) != 0)
            {
                throw new ArgumentException("Error and API logging is not supported on connection based logging");
            }
            if (this.defaultLog.Configuration == null)
            {
                return true;
            }
            return VerifyCategoryCompatibility(this.defaultLog.Configuration.Categories, connectionLog);
        }

        /// <summary>
        /// Starts logging to the host system.
        /// </summary>
        /// <remarks>
        /// Logging shall be started in a separate thread to avoid impact on the ECU communication.
        /// </remarks>
        public void Start(ApplicationLogFileConfiguration configuration)
        {
            // Validation runs before the configuration is stored, so a rejected call leaves the
            // previous default configuration in place.
            if (!VerifyCompatibilityForNewDefault(configuration.Categories))
            {
                throw new ArgumentException("Default configuration using ERROR, must also log same categories as connection based configurations");
            }
            this.defaultLog.Configuration = configuration;
            // Configure with no connection rebuilds everything, including every connection entry,
            // around the new default.
            this.Configure();
        }

        /// <summary>
        /// Starts logging to the host system.
        /// </summary>
        /// <remarks>
        /// Logging shall be started in a separate thread to avoid impact on the ECU communication.
        /// </remarks>
        public void Start(ApplicationLogStreamConfiguration configuration)
        {
            if (!VerifyCompatibilityForNewDefault(configuration.Categories))
            {
                throw new ArgumentException("Default configuration using ERROR, must also log same categories as connection based configurations");
            }
            this.defaultLog.Configuration = configuration;
            // Same flow as the file overload; Configure later copies this configuration's stream
            // and encoding into StreamAppender.
            this.Configure();
        }

        /// <summary>
        /// Starts logging to the host system.
        /// </summary>
        public void Start(IConnection connection, ApplicationLogFileConfiguration configuration)
        {
            // The lock covers validation, replacement and reconfiguration together, so no other
            // Start or Configure sees a half-updated dictionary.
            lock (connectionBasedLogs)
            {
                if (!VerifyCompatibilityForNewConnection(configuration.Categories))
                {
                    throw new ArgumentException("Connection based configurations cannot log more than default configuration if using ERROR");
                }
                // A new logger and pair are created whether or not the connection was already
                // known. Replacing the entry drops any pair it shared with a parent.
                if (!connectionBasedLogs.ContainsKey(connection))
                {
                    connectionBasedLogs.Add(connection, new PairOfLogAndConfig(LogManager.GetLogger(GetLoggerName(GetApplicationLoggerName(), connection)), configuration));
                }
                else
                {
                    connectionBasedLogs[connection] = new PairOfLogAndConfig(LogManager.GetLogger(GetLoggerName(GetApplicationLoggerName(), connection)), configuration);
                }
                // isNewConnection false makes Configure hand this connection to ConfigFactory only
                // while it processes this connection's own entry.
                this.Configure(connection, false);
            }
        }

        /// <summary>
        /// Starts logging to the host system.
        /// </summary>
        public void Start(IConnection connection, ApplicationLogStreamConfiguration configuration)
        {
            // Always throws. Stream output exists only for the default log, through
            // StreamAppender's static stream.
            throw new ArgumentException("Connection based logging is not possible to do when using streams");
        }

        /// <summary>
        /// Makes childConnection share parentConnection's entry, adding or overwriting the child's
        /// key. It throws if the parent has no entry, and in that case any existing child entry
        /// stays unchanged.
        /// </summary>
        internal void Start(IConnection parentConnection, IConnection childConnection)
        {
            lock (connectionBasedLogs)
            {
                if (!connectionBasedLogs.ContainsKey(childConnection))
                {
                    if (connectionBasedLogs.ContainsKey(parentConnection))
                    {
                        var pair = connectionBasedLogs[parentConnection];
                        connectionBasedLogs.Add(childConnection, pair);
                    }
                    else
                    {
                        throw new ArgumentException("No parent connnection established");
                    }
                }
                else
                {
                    if (connectionBasedLogs.ContainsKey(parentConnection))
                    {
                        connectionBasedLogs[childConnection] = connectionBasedLogs[parentConnection];
                    }
                    else
                    {
                        throw new ArgumentException("No parent connnection established");
                    }
                }
                this.Configure(childConnection, false);
            }
        }

        /// <summary>
        /// Informs of an existing connection
        /// </summary>
        /// <param name="connection"></param>
        public void InformNewConnection(IConnection connection)
        {
            // Removes every entry whose connection yields the same logger name as the new one,
            // then adds an entry with no configuration. The names are built from a fixed
            // placeholder default, so only the connection name and channel prefix decide a match,
            // and all connections without an adapter match each other. Example: an old and a new
            // connection both named ECU1 on channel 2 give the same key, so the old entry is
            // removed. A connection that is already present also matches itself, so it is removed
            // and re-added with a null configuration.
            lock (connectionBasedLogs)
            {
                var key = GetLoggerName("Something", connection);
                var connetionsToRemove = new List<IConnection>();
                foreach (var existingConnection in connectionBasedLogs)
                {
                    if (GetLoggerName("Something", existingConnection.Key) == key)
                    {
                        connetionsToRemove.Add(existingConnection.Key);
                    }
                }
                foreach (var connectionToRemove in connetionsToRemove)
                {
                    connectionBasedLogs.Remove(connectionToRemove);
                }
                if (!connectionBasedLogs.ContainsKey(connection))
                {
                    connectionBasedLogs.Add(connection, new PairOfLogAndConfig(LogManager.GetLogger(GetLoggerName(GetApplicationLoggerName(), connection)), (ApplicationLogConfiguration)null));
                }
                // isNewConnection true makes Configure hand this connection to ConfigFactory for
                // the default appender and pass null for every connection entry.
                this.Configure(connection, true);
            }
        }

        /// <summary>
        /// Informs of an existing connection
        /// </summary>
        /// <param name="connection"></param>
        public void InformDestroyedConnection(IConnection connection)
        {
            lock (connectionBasedLogs)
            {
                // Only removes the key; Configure is not called here. Removing a child leaves a
                // parent that shares the same pair untouched.
                connectionBasedLogs.Remove(connection);
            }
        }

        /// <summary>
        /// Stops logging to the host system.
        /// </summary>
        /// <remarks>
        /// Logging shall be stopped in a separate thread to avoid impact on the ECU communication.
        /// </remarks>
        public void Stop()
        {
            // Resets the logger setup and clears every stored configuration, but keeps the
            // dictionary entries and their loggers, so GetApplicationLogger still resolves
            // connection loggers. Because the default configuration is now null,
            // GetApplicationLoggerName falls back to "APP".
            lock (connectionBasedLogs)
            {
                LogManager.ResetConfiguration();
                defaultLog.Configuration = null;
                foreach (var log in this.connectionBasedLogs)
                {
                    log.Value.Configuration = null;
                }
            }
        }

        /// <summary>
        /// Configure replaces this logger after each rebuild, because the configured application
        /// logger name may change.
        /// </summary>
        public IApciLog ApplicationLogger
        {
            get
            {
                return defaultLog.Log;
            }
        }

        /// <summary>
        /// Falls back to the default logger for a null or unregistered connection, including one
        /// removed by InformDestroyedConnection.
        /// </summary>
        internal IApciLog GetApplicationLogger(IConnection connection)
        {
            lock (connectionBasedLogs)
            {
                if (connection == null || !connectionBasedLogs.ContainsKey(connection))
                {
                    return defaultLog.Log;
                }
                return connectionBasedLogs[connection].Log;
            }
        }

        /// <summary>
        /// Returns the shared default name for a null or unregistered connection. Otherwise it
        /// appends the string forms of adapter and protocol, so connections with equal adapter and
        /// protocol get the same appender name.
        /// </summary>
        string GetAppenderName(IConnection connection)
        {
            lock (connectionBasedLogs)
            {
                if (connection == null || !connectionBasedLogs.ContainsKey(connection))
                {
                    return AppenderName;
                }
                return AppenderName + "_" + connection.Adapter + connection.Protocol;
            }
        }

        /// <summary>
        /// Prefixes a logger name with the connection name and an optional channel. Example: name
        /// ECU1, channel 2 and default APP give "ECU1:Ch2 APP"; with no channel the result is "ECU1
        /// APP". A null connection or adapter returns the default name unchanged, so such
        /// connections use the same loggers as the default log.
        /// </summary>
        string GetLoggerName(string defaultName, IConnection connection)
        {
            if (connection == null || connection.Adapter == null)
            {
                return defaultName;
            }
            var sb = new StringBuilder();
            sb.Append(connection.Name);
            if (connection.Settings.AdapterSettings.Channel != null)
            {
                sb.AppendFormat(":Ch{0}", connection.Settings.AdapterSettings.Channel);
            }
            sb.Append(" ");
            sb.Append(defaultName);
            return sb.ToString();
        }
        internal string GetApplicationLoggerName(IConnection connection)
        {
            return GetLoggerName(GetApplicationLoggerName(), connection);
        }
        /// <summary>
        /// Each of these helpers applies the connection prefix to one fixed logger name from
        /// ApplicationLogConfiguration. These are the names Configure evaluates per connection.
        /// </summary>
        internal string GetTea2PlusCommunicationLoggerName(IConnection connection)
        {
            return GetLoggerName(ApplicationLogConfiguration.Tea2PlusCommunicationLoggerName, connection);
        }
        internal string GetDoipCommunicationLoggerName(IConnection connection)
        {
            return GetLoggerName(ApplicationLogConfiguration.DoipCommunicationLoggerName, connection);
        }
        internal string GetTea2PlusCanCommunicationLoggerName(IConnection connection)
        {
            return GetLoggerName(ApplicationLogConfiguration.Tea2PlusCanCommunicationLoggerName, connection);
        }
        internal string GetTea2PlusUudtCommunicationLoggerName(IConnection connection)
        {
            return GetLoggerName(ApplicationLogConfiguration.Tea2PlusUudtCommunicationLoggerName, connection);
        }
        internal string GetSwdlStatisticsLoggerName(IConnection connection)
        {
            return GetLoggerName(ApplicationLogConfiguration.SwdlStatisticsLoggerName, connection);
        }

        /// <summary>
        /// Returns "APP" whenever no default configuration is set, which is before the first Start
        /// and after Stop.
        /// </summary>
        internal string GetApplicationLoggerName()
        {
            if (this.Configuration == null)
            {
                return "APP";
            }
            return Configuration.ApplicationLoggerName;
        }

        /// <summary>
        /// Rebuilds the full setup under the lock. It starts from a fresh document from
        /// ConfigFactory, adds the default appender and loggers when a default configuration
        /// exists, then adds loggers for every connection entry with an adapter. The finally block
        /// clears ConfigFactory.Connection even when building throws, so a later call does not see
        /// a stale connection.
        /// </summary>
        private void Configure(IConnection connection = null, bool isNewConnection = false)
        {
            try
            {

                lock (this.connectionBasedLogs)
                {
                    // GetConfig runs with the target connection set; the value is then reset for
                    // each step below.
                    ConfigFactory.Connection = connection;
                    XDocument xmlConfig = ConfigFactory.GetConfig();

                    ApplicationLogStreamConfiguration steamConfig = this.defaultLog.Configuration as ApplicationLogStreamConfiguration;
                    ApplicationLogFileConfiguration fileConfig = this.defaultLog.Configuration as ApplicationLogFileConfiguration;
                    XElement appender = null;
                    ConfigFactory.Connection = isNewConnection ? connection : null;
                    if (steamConfig != null)
                    {
                        // The stream and encoding are stored in static StreamAppender fields
                        // before the appender element is created.
                        StreamAppender.Stream = steamConfig.Stream;
                        StreamAppender.Encoding = steamConfig.Encoding;
                        appender = ConfigFactory.GetStreamAppender(AppenderName);
                    }
                    // If the configuration is neither a stream nor a file configuration, appender
                    // stays null and no default loggers are added.
                    if (fileConfig != null)
                    {
                        appender = ConfigFactory.GetFileAppender(AppenderName, fileConfig);
                    }

                    // Without a default appender these values stay in effect for the connection
                    // loop. Application counts as a default category, and the root is treated as
                    // carrying the default appender, so no connection logger lists AppenderName.
                    bool isRootAppenderUsed = true;
                    LogCategory defaultCategories = LogCategory.Application;
                    if (appender != null)
                    {
                        xmlConfig.Root.Add(appender);
                        defaultCategories = this.defaultLog.Configuration.Categories;
                        // EvaluateRoot adds a root logger only when Error is logged. In that case
                        // the category loggers below carry no explicit appender; otherwise each
                        // enabled logger lists AppenderName itself.
                        isRootAppenderUsed = EvaluateRoot(xmlConfig, defaultCategories);

                        // Adds one un-prefixed logger per category found in defaultCategories; a
                        // logger whose flag is absent is not added.
                        EvaluateLogger(ApplicationLogConfiguration.Tea2CommunicationLoggerName, xmlConfig, defaultCategories, LogCategory.Communication, isRootAppenderUsed);
                        EvaluateLogger(ApplicationLogConfiguration.DoipCommunicationLoggerName, xmlConfig, defaultCategories, LogCategory.Communication, isRootAppenderUsed);
                        EvaluateLogger(ApplicationLogConfiguration.Tea2PlusCommunicationLoggerName, xmlConfig, defaultCategories, LogCategory.Communication, isRootAppenderUsed);

                        EvaluateLogger(ApplicationLogConfiguration.ApiLoggerName, xmlConfig, defaultCategories, LogCategory.Api, isRootAppenderUsed);
                        EvaluateLogger(ApplicationLogConfiguration.SwdlStatisticsLoggerName, xmlConfig, defaultCategories, LogCategory.SwdlStatistics, isRootAppenderUsed);
                        EvaluateLogger(this.GetApplicationLoggerName(), xmlConfig, defaultCategories, LogCategory.Application, isRootAppenderUsed);
                    }

                    // Tracks the logger names already written in this pass. Connections with the
                    // same name and channel, such as a child registered through Start(parent,
                    // child), yield the same names, so each logger is written once. Each name is
                    // checked only if the one before it was new. The SwdlStatistics and
                    // application loggers are added only when all four communication names were
                    // new.
                    List<string> configuredTea2Loggers = new List<string>();
                    foreach (var log in this.connectionBasedLogs)
                    {
                        // Entries without an adapter are skipped, because their names would be the
                        // un-prefixed ones already handled above.
                        if (log.Key.Adapter != null)
                        {
                            ConfigFactory.Connection = !isNewConnection && (log.Key == connection) ? connection : null;
                            ApplicationLogStreamConfiguration connectionStreamConfig = log.Value.Configuration as ApplicationLogStreamConfiguration;
                            ApplicationLogFileConfiguration connectionFileConfig = log.Value.Configuration as ApplicationLogFileConfiguration;

                            // A connection with no configuration keeps Error and an empty appender
                            // name, so its loggers are added only where the default categories ask
                            // for them.
                            LogCategory categories = LogCategory.Error;
                            XElement connectionAppender = null;
                            string appenerName = "";
                            if (log.Value.Configuration != null)
                            {
                                categories = log.Value.Configuration.Categories;
                                if (connectionStreamConfig != null)
                                {
                                    connectionAppender = ConfigFactory.GetStreamAppender(this.GetAppenderName(log.Key));
                                }
                                if (connectionFileConfig != null)
                                {
                                    connectionAppender = ConfigFactory.GetFileAppender(this.GetAppenderName(log.Key), connectionFileConfig);
                                }
                                if (connectionAppender != null)
                                {
                                    xmlConfig.Root.Add(connectionAppender);
                                    appenerName = this.GetAppenderName(log.Key);
                                }
                            }

                            string loggerName = GetDoipCommunicationLoggerName(log.Key);
                            if (!configuredTea2Loggers.Contains(loggerName))
                            {
                                configuredTea2Loggers.Add(loggerName);
                                EvaluateLogger(loggerName, xmlConfig, categories, LogCategory.Communication, appenerName, isRootAppenderUsed, defaultCategories);
                                loggerName = GetTea2PlusCommunicationLoggerName(log.Key);
                                if (!configuredTea2Loggers.Contains(loggerName))
                                {
                                    configuredTea2Loggers.Add(loggerName);
                                    EvaluateLogger(loggerName, xmlConfig, categories, LogCategory.Communication, appenerName, isRootAppenderUsed, defaultCategories);
                                    loggerName = GetTea2PlusUudtCommunicationLoggerName(log.Key);
                                    if (!configuredTea2Loggers.Contains(loggerName))
                                    {
                                        configuredTea2Loggers.Add(loggerName);
                                        EvaluateLogger(loggerName, xmlConfig, categories, LogCategory.Communication, appenerName, isRootAppenderUsed, defaultCategories);
                                        loggerName = GetTea2PlusCanCommunicationLoggerName(log.Key);
                                        if (!configuredTea2Loggers.Contains(loggerName))
                                        {
                                            configuredTea2Loggers.Add(loggerName);
                                            // The CAN logger is tied to LowLevelCommunication
                                            // rather than Communication.
                                            EvaluateLogger(loggerName, xmlConfig, categories, LogCategory.LowLevelCommunication, appenerName, isRootAppenderUsed, defaultCategories);
                                            EvaluateLogger(GetSwdlStatisticsLoggerName(log.Key), xmlConfig, categories, LogCategory.SwdlStatistics, appenerName, isRootAppenderUsed, defaultCategories);
                                            EvaluateLogger(GetApplicationLoggerName(log.Key), xmlConfig, categories, LogCategory.Application, appenerName, isRootAppenderUsed, defaultCategories);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Configure(xmlConfig);
                    // Fetched after the rebuild because the application logger name may have
                    // changed with the new configuration.
                    this.defaultLog.Log = LogManager.GetLogger(this.GetApplicationLoggerName());
                }
            }
            finally
            {
                ConfigFactory.Connection = null;
            }
        }

        /// <summary>
        /// Lists the connection appender when the connection categories contain flag and an
        /// appender name exists. It adds AppenderName when the default categories contain flag and
        /// the root does not carry it. When only the default wants the flag and the root carries
        /// the appender, the logger is still added, with an empty list. Example: categories
        /// Communication, appender X and defaults Error|Application give [X] for flag
        /// Communication, an empty list for flag Application, and no logger for SwdlStatistics.
        /// </summary>
        private static void EvaluateLogger(string loggerName, XDocument xmlConfig, LogCategory categories, LogCategory flag, string appenderName, bool isRootAppenderUsed, LogCategory defaultCategories)
        {
            List<string> appenderList = new List<string>();
            bool defaultUsed = false;
            if (((categories & flag) > 0) && !String.IsNullOrEmpty(appenderName))
            {
                appenderList.Add(appenderName);
            }
            if (((defaultCategories & flag) > 0))
            {
                defaultUsed = true;
                if (!isRootAppenderUsed)
                {
                    appenderList.Add(AppenderName);
                }
            }
            if (appenderList.Count == 0 && !defaultUsed)
            {
                return;
            }
            XElement logger = ConfigFactory.GetLogger(loggerName, InfoLevel, appenderList.ToArray());
            xmlConfig.Root.Add(logger);
        }

        /// <summary>
        /// Default-only variant. It adds the logger only when categories contain flag, and lists
        /// AppenderName only when the root does not carry it.
        /// </summary>
        private static void EvaluateLogger(string loggerName, XDocument xmlConfig, LogCategory categories, LogCategory flag, bool isRootAppenderUsed)
        {
            if ((categories & flag) > 0)
            {
                string[] appender = new string[0];
                if (!isRootAppenderUsed)
                {
                    appender = new string[] { AppenderName };
                }
                XElement logger = ConfigFactory.GetLogger(loggerName, InfoLevel, appender);
                xmlConfig.Root.Add(logger);
            }
        }

        /// <summary>
        /// Adds a root logger at ERROR level bound to the default appender when Error is set. It
        /// reports whether it did so, which decides how the other loggers reference that appender.
        /// </summary>
        private static bool EvaluateRoot(XDocument xmlConfig, LogCategory categories)
        {
            if ((categories & LogCategory.Error) > 0)
            {
                XElement root = ConfigFactory.GetRootLogger(ErrorLevel, AppenderName);
                xmlConfig.Root.Add(root);
                return true;
            }
            return false;
        }

        private static void Configure(XDocument xmlConfig)
        {
            MemoryStream ms = new MemoryStream();
            using (var xtw = new XmlTextWriter(ms, Encoding.ASCII))
            {
                xmlConfig.Save(xtw);
            }
            using (Stream fs = new MemoryStream(ms.ToArray()))
            {
            }
        }

        /// <summary>
        /// Writes a message to the log.
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(string message)
        {
            // Each overload without a connection forwards null, which GetApplicationLogger maps to
            // the default logger.
            Write((IConnection)null, message);
        }

        /// <summary>
        /// Writes a formatted message to the log. 
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(string format, object arg)
        {
            Write((IConnection)null, format, arg);
        }

        /// <summary>
        /// Writes a formatted message to the log. 
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(string format, object arg0, object arg1)
        {
            Write((IConnection)null, format, arg0, arg1);
        }
        /// <summary>
        /// Writes a formatted message to the log. 
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(string format, object arg0, object arg1, object arg2)
        {
            Write((IConnection)null, format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Writes a formatted message to the log. 
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(string format, params object[] args)
        {
            Write((IConnection)null, format, args);
        }

        /// <summary>
        /// Writes a message to the log.
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(IConnection connection, string message)
        {
            // The lock is held only while the logger is looked up, not while the message is
            // written.
            this.GetApplicationLogger(connection).Info(message);
        }
        /// <summary>
        /// Writes a formatted message to the log. 
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(IConnection connection, string format, object arg)
        {
            this.GetApplicationLogger(connection).InfoFormat(format, arg);
        }

        /// <summary>
        /// Writes a formatted message to the log. 
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(IConnection connection, string format, object arg0, object arg1)
        {
            this.GetApplicationLogger(connection).InfoFormat(format, arg0, arg1);
        }
        /// <summary>
        /// Writes a formatted message to the log. 
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(IConnection connection, string format, object arg0, object arg1, object arg2)
        {
            this.GetApplicationLogger(connection).InfoFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Writes a formatted message to the log. 
        /// </summary>
        /// <remarks>
        /// Writing to the log can not be expected to be done in a separate thread.
        /// </remarks>
        public void Write(IConnection connection, string format, params object[] args)
        {
            this.GetApplicationLogger(connection).InfoFormat(format, args);
        }
    }
}
