/*
 * Signals that a software item to be downloaded has zero size. It carries the software and the
 * node it was meant for, so the caller can tell which download pairing was affected.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
    using Torronix.ApciPlus.Architecture.Entities;

    /// <summary>
    /// SD - Exception class wich indicates that software has zero size.
    /// </summary>
    public class ZeroSizeSoftwareException : Exception {
        internal ZeroSizeSoftwareException(string message, ISoftware software, INode node)
            : base(message) {
            Software = software;
            Node = node;
        }

        /// <summary>
        /// SD - Gets affected node
        /// </summary>
        public INode Node {
            get;
            private set;
        }

        /// <summary>
        /// SD - Gets software with zero size
        /// </summary>
        public ISoftware Software {
            get;
            private set;
        }
    }
}
