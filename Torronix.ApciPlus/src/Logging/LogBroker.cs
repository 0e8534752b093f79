/*
 * Hands out loggers. A static constructor runs once before first use: it fetches the API logger
 * from LogManager and registers one InternalLog under PrivateApciPlusLogName. Application loggers
 * come straight from LogManager. Internal loggers are found by a linear name search over the
 * registered repositories and obtained through InternalLog.GetLogger, and an unregistered name
 * throws ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Logging
{
    internal static class LogBroker
    {
        internal const string PrivateApciPlusLogName = "InternalApciPlus";
        internal const string Tea2PlusCommunicationLoggerName = "15765-2";
        /// <summary>
        /// The UUDT and CAN names are padded with spaces to seven characters, the same length as
        /// the two standard-number names.
        /// </summary>
        internal const string Tea2PlusUudtCommunicationLoggerName = "UUDT   ";
        internal const string Tea2PlusCanCommunicationLoggerName = "CAN    ";
        internal const string Tea2CommunicationLoggerName = "J1587";
        internal const string DoipCommunicationLoggerName = "13400-2";
        internal const string ApiLoggerName = "API";
        internal const string SwdlStatisticsLoggerName = "SWDL";
        /// <summary>
        /// Repositories searched by name; in this class only CreateInternalApciPlusLog adds to the
        /// list, called from the static constructor.
        /// </summary>
        private static List<InternalLog> list = null;
        private static IApciLog apciPlusApiLog;
 
        /// <summary>
        /// The internal repository must be in the list before any lookup, and C# runs this
        /// constructor before any static member of the class is used.
        /// </summary>
        static LogBroker()
        {
            apciPlusApiLog = LogManager.GetLogger(ApiLoggerName);
            list = new List<InternalLog>();
            CreateInternalApciPlusLog();
        }

        internal static IApciLog GetApplicationLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        internal static InternalLog GetInternalApciPlusLog()
        {
            return GetInternalLog(PrivateApciPlusLogName);
        }

        internal static IApciLog GetInternalApciPlusLogger(System.Type type)
        {
            return GetInternalLogger(PrivateApciPlusLogName, type);
        }

        internal static IApciLog GetInternalApciPlusLogger(string name)
        {
            return GetInternalLogger(PrivateApciPlusLogName, name);
        }

        /// <summary>
        /// Returns the first repository whose name matches by ordinal string equality; an unknown
        /// name throws instead of returning null.
        /// </summary>
        private static InternalLog GetInternalLog(string repositoryName)
        {
            foreach (var repo in list)
            {
                if (repo.Name == repositoryName)
                {
                    return repo;
                }
            }
            throw new ArgumentException(String.Format("Log repository \"{0}\" does not exist.", repositoryName));
        }

        private static IApciLog GetInternalLogger(string repositoryName, System.Type type)
        {
            foreach (var repo in list)
            {
                if (repo.Name == repositoryName)
                {
                    // The repository name is passed on to GetLogger together with the type.
                    return repo.GetLogger(repositoryName, type);
                }
            }
            throw new ArgumentException(String.Format("Logger repository \"{0}\" does not exist.", repositoryName));
        }

        private static IApciLog GetInternalLogger(string repositoryName, string name)
        {
            foreach (var repo in list)
            {
                if (repo.Name == repositoryName)
                {
                    return repo.GetLogger(repositoryName, name);
                }
            }
            throw new ArgumentException(String.Format("Logger repository \"{0}\" does not exist.", repositoryName));
        }

        internal static IApciLog ApiLog
        {
            get
            {
                return apciPlusApiLog;
            }
        }

        private static void CreateInternalApciPlusLog()
        {
            var internalLog = new InternalLog(PrivateApciPlusLogName);
            list.Add(internalLog);
        }
    }
}
