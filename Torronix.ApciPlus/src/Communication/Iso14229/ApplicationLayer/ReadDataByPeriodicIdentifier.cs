/*
 * Builds the request bytes for a ReadDataByPeriodicIdentifier service and defines the parameter
 * types that carry its confirmation and its periodic data. RequestParams turns a transmission mode
 * and a list of periodic identifiers into a byte message. ConfirmParams and the two indication
 * types take the response service identifier from ServiceIdentifier. The two delegate types let
 * callers receive USDT or UUDT periodic data.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    /// <summary>
    /// Implementation of ReadDataByPeriodicIdentifier request message as specified in ISO 14229-1:2006
    /// </summary>
    public static class ReadDataByPeriodicIdentifier
    {
        /// <summary>
        /// Callback shapes for periodic data. The USDT variant gets parameters without a timestamp;
        /// the UUDT variant gets parameters with TimeStamp.
        /// </summary>
        public delegate void USDTIndicationDelegate(PeriodicUSDTIndicationParams parameters);
        public delegate void UUDTIndicationDelegate(PeriodicUUDTIndicationParams parameters);

        public class RequestParams : BaseRequestParams
        {
            public TransmissionMode TransmissionMode;
            public byte[] PeriodicDataIdentifier;

            /// <summary>
            /// The message is SI, then the transmission mode as one byte, then each identifier in
            /// order. For example, identifiers {0x01, 0x02} give [SI, mode, 0x01, 0x02]. An empty
            /// identifier array gives only two bytes.
            /// </summary>
            public override byte[] GetMessage(byte SI)
            {
                var request = new List<byte>();
                request.Add(SI);
                request.Add((byte)TransmissionMode);
                foreach (byte id in PeriodicDataIdentifier)
                {
                    request.Add(id);
                }
                return request.ToArray();
            }
        }

        public class ConfirmParams : BaseConfirmParams
        {
            /// <summary>
            /// The service identifier passed to the base is always
            /// ReadDataByPeriodicIdentifierResponse, whatever result or sub-function is given.
            /// </summary>
            public ConfirmParams(AI ai, Result result, byte? subFunction)
                : base(ai, (byte)ServiceIdentifier.ReadDataByPeriodicIdentifierResponse, result, subFunction)
            {
            }

            /// <summary>
            /// Shorthand for a positive result with no sub-function.
            /// </summary>
            public ConfirmParams(AI ai)
                : this(ai, Result.Positive, null)
            {
            }
        }


        public class PeriodicUSDTIndicationParams : ConfirmParams
        {
            public byte PeriodicDataIdentifier;
            public byte[] DataRecord;

            public PeriodicUSDTIndicationParams(AI ai, Result result, byte? subFunction)
                : base(ai, result, subFunction)
            {
            }

            public PeriodicUSDTIndicationParams(AI ai)
                : this(ai, Result.Positive, null)
            {
            }
        }

        /// <summary>
        /// Has the same shape as the USDT indication, plus a reception TimeStamp.
        /// </summary>
        public class PeriodicUUDTIndicationParams : ConfirmParams
        {
            public byte PeriodicDataIdentifier;
            public byte[] DataRecord;

            public PeriodicUUDTIndicationParams(AI ai, Result result, byte? subFunction)
                : base(ai, result, subFunction)
            {
            }

            public PeriodicUUDTIndicationParams(AI ai)
                : this(ai, Result.Positive, null)
            {
            }
            public uint TimeStamp { get; set; }
        }
    }
}
