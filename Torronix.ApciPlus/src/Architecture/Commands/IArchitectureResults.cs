/*
 * Groups what an architecture scan found on each bus type: lists of ISO 15765, J1587 and J1939
 * results, plus one Iso13400 result.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public interface IArchitectureResults
    {
        List<IIso15765Result> Iso15765Results { get; }
        List<IJ1587Result> J1587Results { get; }
        List<IJ1939Result> J1939Results { get; }
        Iso13400Result Iso13400Result { get; }
        bool FoundAnyArchitecture { get; }
    }
}
