/*
 * Holds the settings that every log configuration shares: a set of categories, the name of the
 * application logger and a text encoding that is always ISO-8859-1. It also exposes fixed logger
 * name strings as static properties. The constructors are internal, so a configuration can only be
 * created through a derived class in this assembly. Some of the names are padded with trailing
 * spaces to seven characters.
 */
using System.Text;

namespace Torronix.ApciPlus.Logging
{
    public abstract class ApplicationLogConfiguration
    {
        public static string Tea2PlusCommunicationLoggerName
        {
            get { return "15765-2"; }
        }
        public static string DoipCommunicationLoggerName
        {
            get { return "13400-2"; }
        }
        public static string Tea2PlusUudtCommunicationLoggerName
        {
            get { return "UUDT   "; }
        }
        public static string Tea2PlusCanCommunicationLoggerName
        {
            get { return "CAN    "; }
        }
        public static string Tea2CommunicationLoggerName
        {
            get { return "J1587"; }
        }
        public static string ApiLoggerName
        {
            get { return "API"; }
        }
        public static string SwdlStatisticsLoggerName
        {
            get { return "SWDL"; }
        }

        /// <summary>
        /// Delegates to the two-argument constructor, so the application logger is named "APP"
        /// unless a caller passes another name.
        /// </summary>
        internal ApplicationLogConfiguration(LogCategory categories)
            : this(categories, DefaultApplicationLoggerName)
        {

        }
        internal ApplicationLogConfiguration(LogCategory categories, string applicationLoggerName)
        {
            // Every instance gets ISO-8859-1 whichever constructor runs. ConfigFactory writes this
            // encoding's BodyName into a file appender's encoding element.
            Encoding = Encoding.GetEncoding("iso-8859-1");
            Categories = categories;
            ApplicationLoggerName = applicationLoggerName;
        }
        public const string DefaultApplicationLoggerName = "APP";
        public string ApplicationLoggerName { get; private set; }
        public LogCategory Categories { get; private set; }
        public Encoding Encoding { get; private set; }

    }
}
