/*
 * Signals that values could not be imported. It carries only a message and an optional inner
 * exception, and it is the base type for the more specific import failures, such as the XML
 * mismatch cases.
 */
namespace Torronix.ApciPlus.Error {
    public class ValueImportNotPossible : System.Exception {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message to describe the exception with</param>
        internal ValueImportNotPossible(string message)
                : base(message) {
            // Empty
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message to describe the exception with</param>
        /// <param name="e">Exception this exception is created from</param>
        internal ValueImportNotPossible(string message, System.Exception e)
                : base(message, e) {
            // Intentionally left free
        }
    }
}
