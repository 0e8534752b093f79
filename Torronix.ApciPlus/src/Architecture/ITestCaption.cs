/*
 * Caption and description texts for one test code, plus status captions keyed by the byte status
 * code the ECU reports.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture
{
    public interface ITestCaption
    {
        string TestCode { get; }
        ITextPropertyValue Caption { get; }
        ITextPropertyValue Description { get; }

        Dictionary<byte, ITextPropertyValue> EcuSpecificExecutionStatusCaptions { get; }
    }
}
