/*
 * Maps each PSID number to its caption, with inherited error reporting.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IPsidCaptionResults : ICanHaveErrors
    {
        IDictionary<short, string> Captions { get; }
    }
}
