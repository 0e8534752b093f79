namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// Exception that occurs when import of database values from XML file fails
    /// </summary>
    public class ImportValueXMLException : ValueImportNotPossible {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message to describe the exception with</param>
        public ImportValueXMLException(string message)
                : base(message) {
            // Empty
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message to describe the exception with</param>
        /// <param name="e">Exception this exception is created from</param>
        public ImportValueXMLException(string message, Exception e)
                : base(message, e) {
            // Intentionally left free
        }
    }
}
