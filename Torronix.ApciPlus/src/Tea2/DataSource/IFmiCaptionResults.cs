/*
 * Maps each FMI byte to its caption, with error reporting inherited from ICanHaveErrors.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IFmiCaptionResults : ICanHaveErrors
    {
        IDictionary<byte, string> Captions { get; }
    }
}
