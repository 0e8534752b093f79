/*
 * Signals an import failure where a value definition does not match the XML. It derives from
 * ValueImportNotPossible, so handlers that catch that base type also catch this one. Its
 * constructors are internal, so only this assembly throws it.
 */
namespace Torronix.ApciPlus.Error {
    public class ValueDefinitionAndXmlMismatchException : ValueImportNotPossible {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message to describe the exception with</param>
        internal ValueDefinitionAndXmlMismatchException(string message)
                : base(message) {
            // Empty
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message to describe the exception with</param>
        /// <param name="e">Exception this exception is created from</param>
        internal ValueDefinitionAndXmlMismatchException(string message, System.Exception e)
                : base(message, e) {
            // Intentionally left free
        }
    }
}
