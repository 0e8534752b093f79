/*
 * The hardware identification an ECU reports (data identifier F191). A Tea2Plus ECU starts it
 * with "TEA2+", followed by a count byte and per hardware component its part number (8 characters)
 * and revision (3 characters); an older ECU reports one text. The text form lists what was read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class Tea2PlusHardwareComponents : IHardwareComponents
    {
        private const string Tag = "TEA2+";
        private static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");
        private readonly List<string> components = new List<string>();

        /// <summary>
        /// Reads the identification from index on and moves index past it.
        /// </summary>
        internal Tea2PlusHardwareComponents(byte[] data, ref int index)
        {
            int start = index;
            try
            {
                index += Tag.Length;
                int count = data[index++];
                for (int i = 0; i < count; i++)
                {
                    string partNumber = IsoLatin1.GetString(data, index, ApplicationComponents.PartNumberLength).TrimEnd('\0', ' ');
                    index += ApplicationComponents.PartNumberLength;
                    string revision = IsoLatin1.GetString(data, index, ApplicationComponents.RevisionLength).TrimEnd('\0', ' ');
                    index += ApplicationComponents.RevisionLength;
                    components.Add(partNumber + " " + revision);
                    Components.Add(new HardwareComponent(i == 0 ? ModuleType.MainHW : ModuleType.SubHW, partNumber));
                }
            }
            catch (Exception e)
            {
                Exception = e;
            }

            MessageData = data.Skip(start).Take(index - start).ToArray();
        }

        public bool IsTea2Plus => true;

        /// <summary>
        /// The hardware components in the order the ECU reports them: the main hardware first.
        /// </summary>
        public List<HardwareComponent> Components { get; } = new List<HardwareComponent>();

        public byte[] MessageData { get; }

        public Exception Exception { get; }

        public override string ToString()
        {
            return string.Join(", ", components);
        }
    }

    /// <summary>
    /// One hardware component of an ECU. The serial number is the ECU's (data identifier F18C) and
    /// is given to the main hardware when it was read.
    /// </summary>
    [Serializable]
    public class HardwareComponent
    {
        internal HardwareComponent(ModuleType moduleType, string partNumber)
        {
            ModuleType = moduleType;
            PartNumber = partNumber;
        }

        public ModuleType ModuleType { get; }

        public string PartNumber { get; }

        public string SerialNumber { get; internal set; }
    }

    [Serializable]
    internal class LegacyHardwareComponents : IHardwareComponents
    {
        private static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Takes the rest of the data from index on as the identification text.
        /// </summary>
        internal LegacyHardwareComponents(byte[] data, ref int index)
        {
            MessageData = data.Skip(index).ToArray();
            index = data.Length;
        }

        public bool IsTea2Plus => false;

        public byte[] MessageData { get; }

        public Exception Exception => null;

        public override string ToString()
        {
            return IsoLatin1.GetString(MessageData).TrimEnd('\0', ' ');
        }
    }
}
