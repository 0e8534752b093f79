/*
 * The chassis identification an ECU reports (data identifier 0100): the brand (3 characters) and
 * the chassis id (up to the end, at most 17 characters), ISO 8859-1.
 */
using System;
using System.Linq;
using System.Text;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class ChassisIdentification : IChassisIdentification
    {
        internal const int BrandLength = 3;
        internal const int MaxChassisIdLength = 17;
        private static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Reads the chassis identification from index on and moves index past it.
        /// </summary>
        internal ChassisIdentification(byte[] data, ref int index)
        {
            int start = index;
            try
            {
                Brand = IsoLatin1.GetString(data, index, BrandLength).TrimEnd('\0', ' ');
                index += BrandLength;
                int length = Math.Min(MaxChassisIdLength, data.Length - index);
                ChassisId = IsoLatin1.GetString(data, index, length).TrimEnd('\0', ' ');
                index += length;
            }
            catch (Exception e)
            {
                Exception = e;
            }

            MessageData = data.Skip(start).Take(index - start).ToArray();
        }

        public Exception Exception { get; }

        public string ChassisId { get; }

        public string Brand { get; }

        public byte[] MessageData { get; }
    }
}
