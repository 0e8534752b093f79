namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// Exception that occurs when database value export is not possible
    /// e.g. if the database is not loaded.
    /// </summary>
    public class ValueExportNotPossible : Exception {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message to describe the exception with</param>
        public ValueExportNotPossible(string message)
                : base(message) {
            // Empty
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message to describe the exception with</param>
        /// <param name="e">Exception this exception is created from</param>
        public ValueExportNotPossible(string message, Exception e)
                : base(message, e) {
            // Intentionally left free
        }
    }
}
