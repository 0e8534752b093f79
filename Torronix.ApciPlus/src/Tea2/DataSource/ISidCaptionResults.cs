/*
 * Maps each SID number to its caption, with inherited error reporting.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface ISidCaptionResults : ICanHaveErrors
    {
        IDictionary<short, string> Captions { get; }
    }
}
