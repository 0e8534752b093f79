/*
 * Holds one J1939 frame decoded from an RP1210 receive buffer, or an error entry built from an
 * exception. ParseMessage reads a timestamp, a 24-bit PGN, the source address and the payload at
 * fixed offsets, all shifted by one byte when echo is on. For an ACK frame with an 8-byte payload
 * it also stores the acknowledged PGN. Equals compares PGN, source and payload bytes, which the
 * engine uses to skip repeated frames.
 */
using System;
using System.Linq;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public class J1939Message : IEquatable<J1939Message>, IJ1939Message
    {
        /// <summary>
        /// -1 marks a frame too short to parse; error entries carry the requested PGN instead.
        /// </summary>
        public int Pgn { get; private set; } = -1;
        private readonly int errorCode;

        public J1939Message(byte[] message, int length, bool echo)
        {
            ParseMessage(message, length, echo);
        }

        public int TimeStamp { get; private set; }
        public byte SourceAddress { get; private set; }
        public IJ1939MessageData Response { get; private set; }
        /// <summary>
        /// Error entries built with an empty code keep errorCode at 0 and so report false here.
        /// </summary>
        public bool Error => this.errorCode > 0;

        public J1939Acknowledge AcknowledgeStatus
        {
            get
            {
                // Response is set only for parsed frames of at least 10 bytes (11 in echo mode);
                // error entries have no Response.
                if (Pgn == (int)J1939Pids.ACK && Response != null)
                {
                    if (Response.Data[0] == (byte)J1939Response.ACK)
                    {
                        return J1939Acknowledge.ACK;
                    }

                    if (Response.Data[0] == (byte)J1939Response.NACK)
                    {
                        return J1939Acknowledge.NACK;
                    }
                }

                return J1939Acknowledge.NA;
            }
        }

        /// <summary>
        /// Builds an error entry, whose Response stays null and TimeStamp 0. A non-empty errorCode
        /// must be numeric text, or Convert.ToInt32 throws.
        /// </summary>
        public J1939Message(string errorCode, string errorMessage, byte sourceAddress, int pgn)
        {
            if (!string.IsNullOrEmpty(errorCode))
            {
                this.errorCode = Convert.ToInt32(errorCode);
            }

            SourceAddress = sourceAddress;
            Pgn = pgn;
        }

        private void ParseMessage(byte[] message, int length, bool echo)
        {
            var timeStampBytes = new byte[4];
            var indexOffset = 0;
            var pgnSrcAdrOffset = 4;
            var sourceAdrOffset = 8;
            var dataOffset = 10;

            // Echo mode adds one leading byte and moves every offset by one; for example, data
            // starts at byte 11 instead of 10.
            if (echo)
            {
                indexOffset++;
                pgnSrcAdrOffset++;
                sourceAdrOffset++;
                dataOffset++;
            }

            // Length under the data offset leaves Pgn at -1 and Response null.
            if (message == null || length < dataOffset)
            {
                return;
            }

            Array.Copy(message, indexOffset, timeStampBytes, 0, 4);
            // Reversed so that the first received byte ends up most significant on little-endian
            // hosts.
            Array.Reverse(timeStampBytes);
            TimeStamp = BitConverter.ToInt32(timeStampBytes, 0);

            // A fresh buffer leaves byte 3 at zero, so the three PGN bytes read as a 24-bit value.
            // The same buffer, with byte 3 still zero, is reused below for the acknowledged PGN.
            timeStampBytes = new byte[4];
            Array.Copy(message, pgnSrcAdrOffset, timeStampBytes, 0, 3);
            Pgn = BitConverter.ToInt32(timeStampBytes, 0);

            SourceAddress = message[sourceAdrOffset];

            // The guard above keeps this length at zero or more.
            var data = new byte[length - dataOffset];
            Array.Copy(message, dataOffset, data, 0, length - dataOffset);

            Response = new J1939MessageData(data);

            if (Pgn != (int)J1939Pids.ACK || Response.Data.Length != 8)
            {
                return;
            }

            Array.Copy(Response.Data, 5, timeStampBytes, 0, 3);
            Response.RequestedPgn = BitConverter.ToInt32(timeStampBytes, 0);
        }

        /// <summary>
        /// Timestamp, RequestedPgn and error code are ignored; two entries without a Response match
        /// on PGN and source alone.
        /// </summary>
        public bool Equals(J1939Message other)
        {
            if (other == null || other.Pgn != Pgn || other.SourceAddress != SourceAddress || (other.Response == null) != (Response == null))
            {
                return false;
            }

            if (Response == null)
            {
                return true;
            }

            if (other.Response.Data.Length != Response.Data.Length)
            {
                return false;
            }

            return !other.Response.Data.Where((t, i) => t != Response.Data[i]).Any();
        }
    }
}
