/*
 * Builds pieces of a log4net XML configuration with LINQ to XML. GetConfig creates an empty
 * log4net root. The appender methods build stream or file appender elements, each with a
 * PatternLayout. The logger methods build logger or root elements that point at appenders by name
 * through appender-ref children. Callers put these together into one document. The static
 * Connection is read each time a layout is built: if it is set, that layout begins with a header
 * line naming the connection. logCongfig supplies the element and attribute names.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Logging
{
    internal static class ConfigFactory
    {
        /// <summary>
        /// Shared mutable state. Only layouts built after this is set get the connection header;
        /// elements built earlier keep no header.
        /// </summary>
        public static IConnection Connection { get; set; }

        internal static XElement GetStreamAppender(string name)
        {
            // Default pattern: the timestamp to milliseconds, then the last dot-separated part of
            // the logger name left-justified in seven columns, then the message and a newline.
            return GetStreamAppender(name, "%date{yyyy-MM-dd HH:mm:ss.fff} %-7logger{1} %message%newline");
        }

        internal static XElement GetStreamAppender(string name, string layout)
        {
            // The type attribute gives log4net the full class name to instantiate. A stream
            // appender gets no file settings, only the layout.
            return new XElement(logCongfig.Elem.appender, new XAttribute(logCongfig.Attr.name, name),
                                new XAttribute(logCongfig.Attr.type, "Torronix.ApciPlus.Logging.StreamAppender"),
                                GetLayout(layout));
        }

        internal static XElement GetFileAppender(string appenderName, ApplicationLogFileConfiguration config)
        {
            return GetFileAppender(appenderName, config,
                                   "%date{yyyy-MM-dd HH:mm:ss.fff} %-7logger{1} %message%newline");
        }

        /// <summary>
        /// Plain appenders get file, appendToFile, encoding, lockingModel and layout. Rolling
        /// appenders get three more elements added afterwards.
        /// </summary>
        private static XElement GetFileAppender(string appenderName, ApplicationLogFileConfiguration config, string layout)
        {
            // appendToFile is always true, so an existing log file is extended rather than
            // replaced. log4net's MinimalLock opens and closes the file around each write, which
            // lets other processes reach it between writes.
            XElement result = new XElement(logCongfig.Elem.appender, new XAttribute(logCongfig.Attr.name, appenderName),
                                           new XAttribute(logCongfig.Attr.type,
                                                          config.UseFileRolling
                                                              ? "log4net.Appender.RollingFileAppender"
                                                              : "log4net.Appender.FileAppender"),
                                           new XElement(logCongfig.Elem.file, GetAttributeValue(config.FileName)),
                                           new XElement(logCongfig.Elem.appendToFile, GetAttributeValue("true")),
                                           new XElement(logCongfig.Elem.encoding,
                                                        GetAttributeValue(config.Encoding.BodyName)),
                                           new XElement(logCongfig.Elem.lockingModel,
                                                        new XAttribute(logCongfig.Attr.type,
                                                                       "log4net.Appender.FileAppender+MinimalLock")),
                                           GetLayout(layout));

            // Rolling is by size only. The maximum size is written as a raw number, e.g. a
            // MaxFileSize of 1048576 gives value="1048576".
            if (config.UseFileRolling)
            {
                result.Add(new XElement(logCongfig.Elem.maximumFileSize, GetAttributeValue(config.MaxFileSize)));
                result.Add(new XElement(logCongfig.Elem.maxSizeRollBackups,
                                        GetAttributeValue(config.MaxSizeRollBackups)));
                result.Add(new XElement(logCongfig.Elem.rollingStyle, GetAttributeValue("Size")));
            }

            return result;
        }

        /// <summary>
        /// Both branches build the same PatternLayout. The only difference is the header element,
        /// which is placed before conversionPattern when a connection is set.
        /// </summary>
        private static XElement GetLayout(string layout)
        {
            if (Connection == null)
                return new XElement(logCongfig.Elem.layout,
                                    new XAttribute(logCongfig.Attr.type, "log4net.Layout.PatternLayout"),
                                    new XElement(logCongfig.Elem.conversionPattern, GetAttributeValue(layout)));

            return new XElement(logCongfig.Elem.layout,
                                new XAttribute(logCongfig.Attr.type, "log4net.Layout.PatternLayout"),
                                GetLogHeaderForConnection(),
                                new XElement(logCongfig.Elem.conversionPattern, GetAttributeValue(layout)));
        }

        /// <summary>
        /// The logger name is hard-coded, with the same text as Tea2PlusCommunicationLoggerName.
        /// Each appender name becomes one appender-ref. An empty array yields a logger with only a
        /// level.
        /// </summary>
        internal static XElement GetLogger15765(string level, params string[] appenders)
        {
            XElement result = new XElement(logCongfig.Elem.logger, new XAttribute(logCongfig.Attr.name, "15765-2"),
                                           new XElement(logCongfig.Elem.level, GetAttributeValue(level)));
            foreach (string appender in appenders)
                result.Add(new XElement(logCongfig.Elem.appender_ref, new XAttribute(logCongfig.Attr.@ref, appender)));
            return result;
        }

        /// <summary>
        /// The logger name "CAN" is hard-coded. The body is otherwise the same as GetLogger15765.
        /// </summary>
        internal static XElement GetLoggerCan(string level, params string[] appenders)
        {
            XElement result = new XElement(logCongfig.Elem.logger, new XAttribute(logCongfig.Attr.name, "CAN"),
                                           new XElement(logCongfig.Elem.level, GetAttributeValue(level)));
            foreach (string appender in appenders)
                result.Add(new XElement(logCongfig.Elem.appender_ref, new XAttribute(logCongfig.Attr.@ref, appender)));
            return result;
        }

        /// <summary>
        /// The name "SWDL" is the same text as SwdlStatisticsLoggerName.
        /// </summary>
        internal static XElement GetLoggerSwdlStatistics(string level, params string[] appenders)
        {
            XElement result = new XElement(logCongfig.Elem.logger, new XAttribute(logCongfig.Attr.name, "SWDL"),
                                           new XElement(logCongfig.Elem.level, GetAttributeValue(level)));
            foreach (string appender in appenders)
                result.Add(new XElement(logCongfig.Elem.appender_ref, new XAttribute(logCongfig.Attr.@ref, appender)));
            return result;
        }

        /// <summary>
        /// The root element has no children; callers add appenders and loggers to it.
        /// </summary>
        internal static XDocument GetConfig()
        {
            return new XDocument(new XElement(logCongfig.Elem.log4net));
        }

        /// <summary>
        /// XAttribute turns the value into its XML string form, e.g. an int of 5 becomes "5". A
        /// null value makes the XAttribute constructor throw, so a null FileName fails while the
        /// appender is being built.
        /// </summary>
        private static XAttribute GetAttributeValue(object value)
        {
            return new XAttribute(logCongfig.Attr.value, value);
        }

        private static XElement GetLogHeaderForConnection()
        {
            // The header text comes from the connection's ToString. The trailing CRLF makes the
            // first log line start on a new line.
            string str = string.Format("==> Connection {0}\r\n", (object)ConfigFactory.Connection);
            // The literal names "value" and "header" are the same strings as logCongfig.Attr.value
            // and Elem.header.
            XAttribute xattribute = new XAttribute((XName)"value", (object)str);
            return new XElement((XName)"header", (object)xattribute);
        }

        /// <summary>
        /// Gets an XElement for the named logger with the given level and appender references.
        /// </summary>
        /// <returns>A &lt;logger&gt; element as XElement</returns>
        public static XElement GetLogger(string loggerName, string level, params string[] appenders)
        {
            XElement result = new XElement(logCongfig.Elem.logger, new XAttribute(logCongfig.Attr.name, loggerName),
                                           new XElement(logCongfig.Elem.level, GetAttributeValue(level)));
            foreach (string appender in appenders)
                result.Add(new XElement(logCongfig.Elem.appender_ref, new XAttribute(logCongfig.Attr.@ref, appender)));
            return result;
        }

        /// <summary>
        /// Gets an XElement for the root logger with the given level and appender references.
        /// </summary>
        /// <returns>A &lt;root&gt; element as XElement</returns>
        public static XElement GetRootLogger(string level, params string[] appenders)
        {
            // A root logger has no name attribute; the level element comes first, then one
            // appender-ref per name.
            XElement result = new XElement(logCongfig.Elem.root);
            result.Add(new XElement(logCongfig.Elem.level, GetAttributeValue(level)));
            foreach (string appender in appenders)
                result.Add(new XElement(logCongfig.Elem.appender_ref, new XAttribute(logCongfig.Attr.@ref, appender)));
            return result;
        }
    }

    /// <summary>
    /// Holds the XML names used by ConfigFactory. Elem builds element names: some from inline
    /// literals, the rest from the private Element constants with the same text. Attr converts the
    /// Attribute constants to XName.
    /// </summary>
    internal static class logCongfig
    {
        /// <summary>
        /// The empty namespace makes every name unqualified, so elements serialize as plain tags
        /// such as &lt;logger&gt; with no namespace.
        /// </summary>
        private static readonly XNamespace Namespace = (XNamespace)"";

        public static class Elem
        {
            public static readonly XName appender = logCongfig.Namespace + "appender";
            public static readonly XName root = logCongfig.Namespace + "root";
            public static readonly XName logger = logCongfig.Namespace + "logger";
            public static readonly XName level = logCongfig.Namespace + "level";
            public static readonly XName foreColor = logCongfig.Namespace + "foreColor";
            public static readonly XName backColor = logCongfig.Namespace + "backColor";
            public static readonly XName header = logCongfig.Namespace + "header";
            public static readonly XName conversionPattern = logCongfig.Namespace + "conversionPattern";
            public static readonly XName appender_ref = logCongfig.Namespace + "appender-ref";
            public static readonly XName mapping = logCongfig.Namespace + "mapping";
            public static readonly XName file = logCongfig.Namespace + Element.file;
            public static readonly XName appendToFile = logCongfig.Namespace + Element.appendToFile;
            public static readonly XName maximumFileSize = logCongfig.Namespace + Element.maximumFileSize;
            public static readonly XName maxSizeRollBackups = logCongfig.Namespace + Element.maxSizeRollBackups;
            public static readonly XName rollingStyle = logCongfig.Namespace + Element.rollingStyle;
            public static readonly XName encoding = logCongfig.Namespace + Element.encoding;
            public static readonly XName lockingModel = logCongfig.Namespace + Element.lockingModel;
            public static readonly XName layout = logCongfig.Namespace + Element.layout;
            public static readonly XName log4net = logCongfig.Namespace + Element.log4net;
        }

        public static class Attr
        {
            public static readonly XName value = (XName)Attribute.value;
            public static readonly XName type = (XName)Attribute.type;
            public static readonly XName @ref = (XName)Attribute.@ref;
            public static readonly XName name = (XName)Attribute.name;
        }

        private static class Attribute
        {
            public const string value = "value";
            public const string type = "type";
            public const string @ref = "ref";
            public const string name = "name";
        }

        private static class Element
        {
            public const string appender = "appender";
            public const string root = "root";
            public const string logger = "logger";
            public const string level = "level";
            public const string foreColor = "foreColor";
            public const string backColor = "backColor";
            public const string header = "header";
            public const string conversionPattern = "conversionPattern";
            public const string appender_ref = "appender-ref";
            public const string mapping = "mapping";
            public const string file = "file";
            public const string appendToFile = "appendToFile";
            public const string maximumFileSize = "maximumFileSize";
            public const string maxSizeRollBackups = "maxSizeRollBackups";
            public const string rollingStyle = "rollingStyle";
            public const string encoding = "encoding";
            public const string lockingModel = "lockingModel";
            public const string layout = "layout";
            public const string log4net = "log4net";
        }
    }
}
