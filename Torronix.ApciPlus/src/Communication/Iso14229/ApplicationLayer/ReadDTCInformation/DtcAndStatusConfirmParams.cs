/*
 * Decodes each read-DTC response made of an availability mask followed by DTC-and-status records.
 * The abstract base does all parsing, and each subclass only supplies the report subfunction that
 * response[1] is compared with. Each record becomes three DTC bytes and a status byte cast to
 * DtcStatusByte.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation
{
	public abstract class DtcAndStatusConfirmParams : ConfirmParams
	{
		/// <summary>
		/// Kept as a raw byte here, while the severity responses cast the same position to
		/// DtcStatusByte.
		/// </summary>
		public byte DTCStatusAvailabilityMask;
		public DTCandStatus[] DTCandStatusRrecord;

		/// <summary>
		/// rt goes to the base constructor together with ai, and the check below compares
		/// reportType with response[1].
		/// </summary>
		public DtcAndStatusConfirmParams(AI ai, byte[] response, ReadDTCSubfunction rt) : base(rt, ai)
		{
			if (((byte)reportType) != response[1])
			{
				MessageContentInvalid(string.Format("Subfunction mismatch. Expected: {0}, actual: {1}.", reportType, response[1]));
			}
			if (response.Length < 3)
				MessageTooShort(response.Length, "DTCStatusAvailabilityMask");
			DTCStatusAvailabilityMask = response[2];

			// Records start at index 3 after SI, subfunction and mask, four bytes each; an 11-byte
			// response gives two records at indexes 3 and 7, and a 3-byte response gives an empty
			// array.
			if ((response.Length - 3) % 4 != 0)
				MessageContentInvalid(string.Format("Bad message length. Incomplete DTCAndStatusRecord."));
			int noOfRecords = (response.Length - 3) / 4;
			DTCandStatusRrecord = new DTCandStatus[noOfRecords];
			for (int i = 0; i < noOfRecords; i++)
			{
				DTCandStatusRrecord[i].DTC.HighByte = response[3 + (i * 4)];
				DTCandStatusRrecord[i].DTC.MiddleByte = response[3 + (i * 4) + 1];
				DTCandStatusRrecord[i].DTC.LowByte = response[3 + (i * 4) + 2];
				DTCandStatusRrecord[i].statusOfDtc = (DtcStatusByte)response[3 + (i * 4) + 3];
			}
		}
	}

	/// <summary>
	/// Passes reportSupportedDTC; the other subclasses below differ only in the subfunction they
	/// pass.
	/// </summary>
	public class SupportedDTCConfirmParams : DtcAndStatusConfirmParams
	{
		public SupportedDTCConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportSupportedDTC)
		{
		}
	}

	public class DTCByStatusMaskConfirmParams : DtcAndStatusConfirmParams
	{
		public DTCByStatusMaskConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportDTCByStatusMask)
		{
		}
	}

	public class FirstTestFailedDTCConfirmParams : DtcAndStatusConfirmParams
	{
		public FirstTestFailedDTCConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportFirstTestFailedDTC)
		{
		}
	}

	public class FirstConfirmedDTCConfirmParams : DtcAndStatusConfirmParams
	{
		public FirstConfirmedDTCConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportFirstConfirmedDTC)
		{
		}
	}

	public class MostRecentTestFailedDTCConfirmParams : DtcAndStatusConfirmParams
	{
		public MostRecentTestFailedDTCConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportMostRecentTestFailedDTC)
		{
		}
	}

	public class MostRecentConfirmedDTCConfirmParams : DtcAndStatusConfirmParams
	{
		public MostRecentConfirmedDTCConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportMostRecentConfirmedDTC)
		{
		}
	}

	public class MirrorMemoryDTCByStatusMaskConfirmParams : DtcAndStatusConfirmParams
	{
		public MirrorMemoryDTCByStatusMaskConfirmParams(AI ai, byte[] response)
			: base(ai, response, ReadDTCSubfunction.reportMirrorMemoryDTCByStatusMask)
		{
		}
	}

	public class EmissionsRelatedOBDDTCByStatusMaskConfirmParams : DtcAndStatusConfirmParams
	{
		public EmissionsRelatedOBDDTCByStatusMaskConfirmParams(AI ai, byte[] response)
			: base(ai, response, ReadDTCSubfunction.reportEmissionsRelatedOBDDTCByStatusMask)
		{
		}
	}

	public class DTCWithPermanentStatusConfirmParams : DtcAndStatusConfirmParams
	{
		public DTCWithPermanentStatusConfirmParams(AI ai, byte[] response)
			: base(ai, response, ReadDTCSubfunction.reportDTCWithPermanentStatus)
		{
		}
	}

}
