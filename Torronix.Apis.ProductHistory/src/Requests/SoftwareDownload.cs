/*
 * Describes one software download attempt as read-only values: its result, name, operation, UTC
 * start and end, changed nodes and part number. It also gives a short text summary.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductHistory.Requests
{
    public class SoftwareDownload
    {
        public bool Passed { get; }
        public string Name { get; }
        public string Operation { get; }
        public DateTime StartUtc { get; }
        public DateTime EndUtc { get; }
        public List<Node> Changes { get; }
        public string PartNumber { get; }

        public SoftwareDownload(bool passed, string name, string operation, DateTime startUtc, DateTime endUtc, List<Node> changes, string partNumber)
        {
            Passed = passed;
            Name = name;
            Operation = operation;
            StartUtc = startUtc;
            EndUtc = endUtc;
            // Changes is the only argument checked for null, so callers can loop over it without a
            // guard. The list itself is kept, not copied.
            Changes = changes ?? throw new ArgumentNullException(nameof(changes));
            PartNumber = partNumber;
        }

        public override string ToString()
        {
            // Only Passed and Operation appear, e.g. "Software download. Passed = True, Operation
            // = Flash".
            return string.Format("Software download. Passed = {0}, Operation = {1}", Passed, Operation);
        }
    }
}
