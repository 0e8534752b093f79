/*
 * Groups the exceptions raised while reading XML. Each carries a message from the caller plus the
 * context needed to find the problem: the file name, the offending tag, the element and its
 * out-of-range value, or the missing schema. All constructors are internal. The context properties
 * are set only in the constructors.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// Exception thrown when an error occurs during parsing of an XML document
    /// </summary>
    public class XmlParseException : Exception {
        /// <summary>
        /// Only this type keeps an inner exception, so the underlying parser error stays available
        /// to whoever catches it.
        /// </summary>
        internal XmlParseException(string fileName, string message, Exception innerException)
            : base(message, innerException) {
            FileName = fileName;
        }

        public string FileName {
            get;
            private set;
        }
    }

    /// <summary>
    /// Exception thrown when a mandatory tag is missing in an XML element / tag
    /// </summary>
    public class XmlMissingTagException : Exception {
        internal XmlMissingTagException(string tagName, string message)
            : base(message) {
            Tag = tagName;
        }

        public string Tag {
            get;
            private set;
        }
    }

    /// <summary>
    /// Exception thrown when an XML tag is invalid
    /// </summary>
    public class XmlInvalidTagException : Exception {
        internal XmlInvalidTagException(string tagName, string message)
            : base(message) {
            Tag = tagName;
        }

        public string Tag {
            get;
            private set;
        }
    }

    /// <summary>
    /// Exception thrown when an XML element has a value outside defined range.
    /// </summary>
    public class XmlElementOutOfRangeException : Exception {
        /// <summary>
        /// The value is stored as text, so the caller decides how to render a number before
        /// throwing.
        /// </summary>
        internal XmlElementOutOfRangeException(string element, string value, string message)
            : base(message) {
            Element = element;
            Value = value;
        }

        public string Element {
            get;
            private set;
        }

        public string Value {
            get;
            private set;
        }
    }

    /// <summary>
    /// Exception thrown when the specified scheme does not exist.
    /// </summary>
    public class XmlSchemaNotExistingException : Exception {
        public string Schema {
            get;
            private set;
        }

        internal XmlSchemaNotExistingException(string schema, string message) : base(message) {
            Schema = schema;
        }
    }
}
