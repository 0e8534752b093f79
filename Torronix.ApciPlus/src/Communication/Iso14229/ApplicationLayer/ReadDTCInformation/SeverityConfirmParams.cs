/*
 * Decodes read-DTC responses made of an availability mask and six-byte severity records; two
 * subclasses supply the report subfunction checked against response[1], and the abstract base does
 * the parsing.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation
{
	public abstract class SeverityConfirmParams : ConfirmParams
	{
		public DtcStatusByte DTCStatusAvailabilityMask;
		public DTCandSeverity[] DTCAndSeverityRecord;

		public SeverityConfirmParams(AI ai, byte[] response, ReadDTCSubfunction rt) : base(rt, ai)
		{
			if (((byte)reportType) != response[1])
			{
				MessageContentInvalid(string.Format("Subfunction mismatch. Expected: {0}, actual: {1}.", reportType, response[1]));
			}
			if (response.Length < 3)
				MessageTooShort(response.Length, "DTCStatusAvailabilityMask");
			DTCStatusAvailabilityMask = (DtcStatusByte)response[2];

			// Records start at index 3, so a 15-byte response gives two records at indexes 3 and
			// 9, and a 3-byte response gives none.
			if ((response.Length - 3) % 6 != 0)
				MessageContentInvalid(string.Format("Bad message length. Incomplete DTCAndSeverityRecord."));

			int noOfRecords = (response.Length - 3) / 6;
			DTCAndSeverityRecord = new DTCandSeverity[noOfRecords];
			for (int i = 0; i < noOfRecords; i++)
			{
				// Within a record the order is severity, functional unit, three DTC bytes, then
				// status, so the DTC sits at offsets 2 to 4 rather than at the start as in the
				// four-byte record layouts.
				DTCAndSeverityRecord[i].DTCSeverity = (DtcSeverity)response[3 + (i * 6)];
				DTCAndSeverityRecord[i].DTCFunctionalUnit = response[3 + (i * 6) + 1];
				DTCAndSeverityRecord[i].DTC.HighByte = response[3 + (i * 6) + 2];
				DTCAndSeverityRecord[i].DTC.MiddleByte = response[3 + (i * 6) + 3];
				DTCAndSeverityRecord[i].DTC.LowByte = response[3 + (i * 6) + 4];
				DTCAndSeverityRecord[i].statusOfDTC = (DtcStatusByte)response[3 + (i * 6) + 5];
			}
		}
	}

	public class DTCBySeverityMaskRecordConfirmParams : SeverityConfirmParams
	{
		public DTCBySeverityMaskRecordConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportDTCBySeverityMaskRecord)
		{
		}
	}

	public class SeverityInformationOfDTCConfirmParams : SeverityConfirmParams
	{
		public SeverityInformationOfDTCConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportSeverityInformationOfDTC)
		{
		}
	}
}
