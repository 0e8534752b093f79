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
    internal class Tea2PlusHardwareComponents : IHardwareComponents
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
                }
            }
            catch (Exception e)
            {
                Exception = e;
            }

            MessageData = data.Skip(start).Take(index - start).ToArray();
        }

        public bool IsTea2Plus => true;

        public byte[] MessageData { get; }

        public Exception Exception { get; }

        public override string ToString()
        {
            return string.Join(", ", components);
        }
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
