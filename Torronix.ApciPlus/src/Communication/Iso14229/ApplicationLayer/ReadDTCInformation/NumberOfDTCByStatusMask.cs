/*
 * Builds the request frames for the read-DTC-information service and parses one kind of count
 * response. Each concrete request class fixes its subfunction in its constructor. The caller then
 * fills the public fields, and GetMessage writes the caller's identifier byte, the subfunction and
 * whatever the CompleteMessage override appends. GetMessage reads the fields when it is called, so
 * they must be set before the frame is built. On the response side, NumberOfDTCConfirmParams
 * parses a raw byte array in its constructor, checking the subfunction and each field's length,
 * and NumberOfDTCByStatusMaskConfirmParams binds it to one subfunction.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;


namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation
{
    /// <summary>
    /// Base for read DTC requests. The frame is the identifier, then the subfunction byte, then
    /// whatever each subclass adds in CompleteMessage.
    /// </summary>
    public abstract class RequestParams : BaseRequestParams
    {
        /// <summary>
        /// Set by the constructor but public, so it can be changed later; GetMessage casts whatever
        /// value it holds at call time to a single byte.
        /// </summary>
        public ReadDTCSubfunction SubFunction;

        /// <summary>
        /// A new list is built on every call, so repeated calls give independent arrays. For
        /// example, RequestNumberOfDTCByStatusMask with mask m gives the 3 bytes SI, subfunction,
        /// m.
        /// </summary>
        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            message.Add((byte)SubFunction);
            // CompleteMessage runs after the two header bytes, so subclass parameters always start
            // at index 2.
            CompleteMessage(message);

            return message.ToArray();
        }

        /// <summary>
        /// Subclasses append their parameters here, after the subfunction byte. The default adds
        /// nothing, which gives a 2-byte request.
        /// </summary>
        protected virtual void CompleteMessage(List<byte> message)
        {
        }

        public RequestParams(ReadDTCSubfunction sf)
            : base()
        {
            SubFunction = sf;
        }
    }

    public class RequestByStatusMask : RequestParams
    {
        /// <summary>
        /// Not set by the constructor; GetMessage sends whatever value it holds when the frame is
        /// built.
        /// </summary>
        public DtcStatusByte DTCStatusMask;

        protected override void CompleteMessage(List<byte> message)
        {
            // The one mask byte makes every status-mask request 3 bytes long.
            message.Add((byte)DTCStatusMask);
        }

        public RequestByStatusMask(ReadDTCSubfunction sf)
            : base(sf) { }
    }

    /// <summary>
    /// This class and the status-mask classes after it differ only in the subfunction they pass,
    /// and all share the 3-byte layout from RequestByStatusMask.
    /// </summary>
    public class RequestNumberOfDTCByStatusMask : RequestByStatusMask
    {
        public RequestNumberOfDTCByStatusMask()
            : base(ReadDTCSubfunction.reportNumberOfDTCByStatusMask) { }
    }

    public class RequestDTCByStatusMask : RequestByStatusMask
    {
        public RequestDTCByStatusMask()
            : base(ReadDTCSubfunction.reportDTCByStatusMask) { }
    }

    public class RequestMirrorMemoryDTCByStatusMask : RequestByStatusMask
    {
        public RequestMirrorMemoryDTCByStatusMask()
            : base(ReadDTCSubfunction.reportMirrorMemoryDTCByStatusMask) { }
    }

    public class RequestNumberOfMirrorMemoryDTCByStatusMask : RequestByStatusMask
    {
        public RequestNumberOfMirrorMemoryDTCByStatusMask()
            : base(ReadDTCSubfunction.reportNumberOfMirrorMemoryDTCByStatusMask) { }
    }

    public class RequestNumberOfEmissionsRelatedOBDDTCByStatusMask : RequestByStatusMask
    {
        public RequestNumberOfEmissionsRelatedOBDDTCByStatusMask()
            : base(ReadDTCSubfunction.reportNumberOfEmissionsRelatedOBDDTCByStatusMask) { }
    }

    public class RequestEmissionsRelatedOBDDTCByStatusMask : RequestByStatusMask
    {
        public RequestEmissionsRelatedOBDDTCByStatusMask()
            : base(ReadDTCSubfunction.reportEmissionsRelatedOBDDTCByStatusMask) { }
    }

    public class RequestDTCSnapshotRecordByDTCNumber : RequestParams
    {
        /// <summary>
        /// Only its three byte properties are read, in high, middle, low order.
        /// </summary>
        public Dtc DTCMaskRecord;
        public byte DTCSnapshotRecordNumber;

        /// <summary>
        /// The 3-byte DTC is written high byte first, then the snapshot record number.
        /// </summary>
        protected override void CompleteMessage(List<byte> message)
        {
            // Gives a 6-byte frame: SI, subfunction, three DTC bytes and the record number.
            message.Add(DTCMaskRecord.HighByte);
            message.Add(DTCMaskRecord.MiddleByte);
            message.Add(DTCMaskRecord.LowByte);
            message.Add(DTCSnapshotRecordNumber);
        }

        public RequestDTCSnapshotRecordByDTCNumber()
            : base(ReadDTCSubfunction.reportDTCSnapshotRecordByDTCNumber) { }
    }

    /// <summary>
    /// No CompleteMessage override, so the frame is just the identifier and subfunction.
    /// </summary>
    public class RequestDTCSnapshotIdentification : RequestParams
    {
        public RequestDTCSnapshotIdentification()
            : base(ReadDTCSubfunction.reportDTCSnapshotIdentification) { }
    }

    public class RequestDTCSnapshotRecordByRecordNumber : RequestParams
    {
        public byte DTCSnapshotRecordNumber;

        protected override void CompleteMessage(List<byte> message)
        {
            // Gives a 3-byte frame: SI, subfunction, record number.
            message.Add(DTCSnapshotRecordNumber);
        }

        public RequestDTCSnapshotRecordByRecordNumber()
            : base(ReadDTCSubfunction.reportDTCSnapshotRecordByRecordNumber) { }
    }

    /// <summary>
    /// Shared by the two extended-data request classes below, so both send the same 6-byte layout
    /// and differ only in subfunction.
    /// </summary>
    public abstract class RequestExtendedDTC : RequestParams
    {
        public Dtc DTCMaskRecord;
        public byte DTCExtendedDataRecordNumber;

        /// <summary>
        /// The 3-byte DTC is written high byte first, then the extended data record number.
        /// </summary>
        protected override void CompleteMessage(List<byte> message)
        {
            message.Add(DTCMaskRecord.HighByte);
            message.Add(DTCMaskRecord.MiddleByte);
            message.Add(DTCMaskRecord.LowByte);
            message.Add(DTCExtendedDataRecordNumber);
        }

        public RequestExtendedDTC(ReadDTCSubfunction sf)
            : base(sf) { }
    }

    public class RequestDTCExtendedDataRecordByDTCNumber : RequestExtendedDTC
    {
        public RequestDTCExtendedDataRecordByDTCNumber()
            : base(ReadDTCSubfunction.reportDTCExtendedDataRecordByDTCNumber) { }
    }

    public class RequestMirrorMemoryDTCExtendedDataRecordByDTCNumber : RequestExtendedDTC
    {
        public RequestMirrorMemoryDTCExtendedDataRecordByDTCNumber()
            : base(ReadDTCSubfunction.reportMirrorMemoryDTCExtendedDataRecordByDTCNumber) { }
    }

    public abstract class RequestBySeverityMask : RequestParams
    {
        /// <summary>
        /// Written as one byte at index 2, ahead of the status mask.
        /// </summary>
        public DtcSeverity DTCSeverityMask;
        public DtcStatusByte DTCStatusMask;

        /// <summary>
        /// The severity mask comes before the status mask.
        /// </summary>
        protected override void CompleteMessage(List<byte> message)
        {
            message.Add((byte)DTCSeverityMask);
            // Gives a 4-byte frame: SI, subfunction, severity mask, status mask.
            message.Add((byte)DTCStatusMask);
        }

        public RequestBySeverityMask(ReadDTCSubfunction sf)
            : base(sf) { }
    }

    public class RequestNumberOfDTCBySeverityMaskRecord : RequestBySeverityMask
    {
        public RequestNumberOfDTCBySeverityMaskRecord()
            : base(ReadDTCSubfunction.reportNumberOfDTCBySeverityMaskRecord) { }
    }

    public class RequestDTCBySeverityMaskRecord : RequestBySeverityMask
    {
        public RequestDTCBySeverityMaskRecord()
            : base(ReadDTCSubfunction.reportDTCBySeverityMaskRecord) { }
    }

    public class RequestSeverityInformationOfDTC : RequestParams
    {
        public Dtc DTCMaskRecord;

        protected override void CompleteMessage(List<byte> message)
        {
            // Gives a 5-byte frame; unlike the snapshot and extended-data requests, no record
            // number follows the DTC.
            message.Add(DTCMaskRecord.HighByte);
            message.Add(DTCMaskRecord.MiddleByte);
            message.Add(DTCMaskRecord.LowByte);
        }

        public RequestSeverityInformationOfDTC()
            : base(ReadDTCSubfunction.reportSeverityInformationOfDTC) { }
    }

    /// <summary>
    /// This class and the ones after it up to RequestDTCWithPermanentStatus add no parameters, so
    /// each builds a 2-byte frame.
    /// </summary>
    public class RequestSupportedDTC : RequestParams
    {
        public RequestSupportedDTC()
            : base(ReadDTCSubfunction.reportSupportedDTC) { }
    }

    public class RequestFirstTestFailedDTC : RequestParams
    {
        public RequestFirstTestFailedDTC()
            : base(ReadDTCSubfunction.reportFirstTestFailedDTC) { }
    }

    public class RequestFirstConfirmedDTC : RequestParams
    {
        public RequestFirstConfirmedDTC()
            : base(ReadDTCSubfunction.reportFirstConfirmedDTC) { }
    }

    public class RequestMostRecentTestFailedDTC : RequestParams
    {
        public RequestMostRecentTestFailedDTC()
            : base(ReadDTCSubfunction.reportMostRecentTestFailedDTC) { }
    }

    public class RequestMostRecentConfirmedDTC : RequestParams
    {
        public RequestMostRecentConfirmedDTC()
            : base(ReadDTCSubfunction.reportMostRecentConfirmedDTC) { }
    }

    public class RequestDTCFaultDetectionCounter : RequestParams
    {
        public RequestDTCFaultDetectionCounter()
            : base(ReadDTCSubfunction.reportDTCFaultDetectionCounter) { }
    }

    public class RequestDTCWithPermanentStatus : RequestParams
    {
        public RequestDTCWithPermanentStatus()
            : base(ReadDTCSubfunction.reportDTCWithPermanentStatus) { }
    }

    /// <summary>
    /// Base for read DTC positive responses, identifier 89. The report type is always set from the
    /// subfunction passed at construction.
    /// </summary>
    public abstract class ConfirmParams : BaseConfirmParams
    {
        /// <summary>
        /// Read-only; it turns the base class's stored subfunction byte back into the enum, so it
        /// reflects the value passed to the constructor.
        /// </summary>
        public ReadDTCSubfunction reportType
        {
            get { return (ReadDTCSubfunction)this.SubFunction.Value; }
        }

        /// <summary>
        /// Every subclass reports a positive result with the read-DTC response identifier, so
        /// negative responses are not represented by these types.
        /// </summary>
        public ConfirmParams(ReadDTCSubfunction rt, AI ai)
            : base(ai, (byte)ServiceIdentifier.ReadDTCInformationResponse, Result.Positive, (byte)rt)
        {
        }
    }

    public abstract class NumberOfDTCConfirmParams : ConfirmParams
    {
        /// <summary>
        /// These three fields are filled only by the constructor, from bytes 2, 3, and 4 to 5 of
        /// the response.
        /// </summary>
        public byte DTCStatusAvailabilityMask;
        public byte DTCFormatIdentifier;
        public UInt16 DTCCount;

        /// <summary>
        /// Parses identifier, subfunction, availability mask, format identifier and a 2-byte
        /// big-endian DTC count. The full response is 6 bytes.
        /// </summary>
        public NumberOfDTCConfirmParams(AI ai, byte[] response, ReadDTCSubfunction rt)
            : base(rt, ai)
        {

            // Reads response[1] before any length check, so a response shorter than 2 bytes throws
            // an index error here.
            if ((byte)reportType != response[1])
            {
                // The expected subfunction is compared with byte 1 only; byte 0 is not examined in
                // this constructor.
                MessageContentInvalid(string.Format("Subfunction mismatch. Expected: {0}, actual: {1}.", reportType, response[1]));
            }

            // Each field's length is checked just before it is read. Reads at the higher indexes
            // rely on MessageTooShort throwing.
            if (response.Length < 3)
            {
                MessageTooShort(response.Length, "DTCStatusAvailabilityMask");
            }
            // Index 2 is reached only after the length check above.
            this.DTCStatusAvailabilityMask = response[2];

            if (response.Length < 4)
            {
                MessageTooShort(response.Length, "DTCFormatIdentifier");
            }
            // The format identifier byte is stored as is, without any check of its value.
            this.DTCFormatIdentifier = response[3];

            if (response.Length < 6)
            {
                // A 5-byte response passes the first two checks but stops here, because the count
                // needs both bytes 4 and 5. Bytes after index 5 are ignored.
                MessageTooShort(response.Length, "DTCCount");
            }
            // For example, bytes 0x01 and 0x02 give a count of 258.
            this.DTCCount = (UInt16)((response[4] << 8) + (response[5]));
        }
    }

    public class NumberOfDTCByStatusMaskConfirmParams : NumberOfDTCConfirmParams
    {
        /// <summary>
        /// Fixes the expected subfunction to reportNumberOfDTCByStatusMask, so byte 1 of the
        /// response must match the value sent by RequestNumberOfDTCByStatusMask.
        /// </summary>
        public NumberOfDTCByStatusMaskConfirmParams(AI ai, byte[] response)
            : base(ai, response, ReadDTCSubfunction.reportNumberOfDTCByStatusMask)
        {
        }
    }
}
