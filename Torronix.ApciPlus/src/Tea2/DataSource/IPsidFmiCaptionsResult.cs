/*
 * Maps each PSID and FMI tuple to its caption object, with inherited error reporting.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IPsidFmiCaptionsResult : ICanHaveErrors
    {
        IDictionary<PsidFmiTuple, PsidFmiCaption> Captions { get; }
    }
}
