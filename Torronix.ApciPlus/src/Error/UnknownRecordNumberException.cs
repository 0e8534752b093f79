/*
 * Reports a record number that the code does not recognise. The message is built from the record
 * name and the number, and the number is kept in RecordNumber for callers.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// The exception that is thrown when an unknown Record number occurres
    /// </summary>
    public class UnknownRecordNumberException : Exception {

        internal UnknownRecordNumberException(string recordName, uint recordNumber)
                : base(CreateMessage(recordName, recordNumber)) {
            RecordNumber = recordNumber;
        }

        private static string CreateMessage(string recordName, uint recordNumber) {
            // The number is printed as at least two uppercase hex digits, so name Foo with number
            // 10 gives "Foo record number 0x0A is not known."
            return string.Format("{0} record number 0x{1:X2} is not known.", recordName, recordNumber);
        }

        /// <summary>
        /// Gets or sets the record number.
        /// </summary>
        /// <value>The unknown record number.</value>
        public uint RecordNumber {
            get;
            private set;
        }
    }
}
