/*
 * What an architecture request found: the ISO 15765 buses (speed, channel and CAN identifier
 * bases that nodes answered on), the J1939 buses and the J1587 bus. DoIP is not looked for, so
 * Iso13400Result stays null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public class ArchitectureResults : IArchitectureResults
    {
        public List<IIso15765Result> Iso15765Results { get; } = new List<IIso15765Result>();

        public List<IJ1587Result> J1587Results { get; } = new List<IJ1587Result>();

        public List<IJ1939Result> J1939Results { get; } = new List<IJ1939Result>();

        public Iso13400Result Iso13400Result { get; internal set; }

        public bool FoundAnyArchitecture => Iso15765Results.Count > 0 || J1587Results.Count > 0 || J1939Results.Count > 0 || Iso13400Result != null;

        public override string ToString()
        {
            return string.Join(", ", Iso15765Results.Cast<object>().Concat(J1939Results).Concat(J1587Results));
        }
    }
}
