/*
 * Captions keyed by MID and product ID arguments; lookups use the key object's equality.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IMidCaptionResults : ICanHaveErrors
    {
        IDictionary<IMidProductIdCaptionArgument, string> Captions { get; }
    }
}
