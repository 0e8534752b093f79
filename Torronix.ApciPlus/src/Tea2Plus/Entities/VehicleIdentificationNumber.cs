/*
 * The VIN an ECU reports (data identifier F190): 17 characters, ISO 8859-1.
 */
using System;
using System.Linq;
using System.Text;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class VehicleIdentificationNumber : IVehicleIdentificationNumber
    {
        internal const int Length = 17;
        private static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Reads the VIN from index on and moves index past it.
        /// </summary>
        internal VehicleIdentificationNumber(byte[] data, ref int index)
        {
            int length = Math.Min(Length, Math.Max(0, data.Length - index));
            MessageData = data.Skip(index).Take(length).ToArray();
            index += length;
            if (length < Length)
            {
                Exception = new FormatException(string.Format("VIN has {0} bytes, {1} expected.", length, Length));
            }
        }

        /// <summary>
        /// Keeps the bytes from start on as the VIN.
        /// </summary>
        internal VehicleIdentificationNumber(byte[] data, int start)
        {
            MessageData = data.Skip(start).ToArray();
        }

        public byte[] MessageData { get; }

        public Exception Exception { get; }

        public override string ToString()
        {
            return IsoLatin1.GetString(MessageData).TrimEnd('\0', ' ');
        }
    }
}
