/*
 * Decodes read-DTC responses carrying one DTC, its status and trailing extended data; two
 * subclasses select the report subfunction that response[1] is compared with, and the shared
 * constructor does the parsing.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation
{
	public abstract class ExtendedDataConfirmParams : ConfirmParams
	{
		public Dtc DTC;
		public DtcStatusByte statusOfDTC;
		public byte[] ExtendedData;

		public ExtendedDataConfirmParams(AI ai, byte[] response, ReadDTCSubfunction rt) : base(rt, ai)
		{
			if (((byte)reportType) != response[1])
			{
				MessageContentInvalid(string.Format("Subfunction mismatch. Expected: {0}, actual: {1}.", reportType, response[1]));
			}
			// Six bytes cover SI, subfunction, three DTC bytes and the status byte.
			if (response.Length < 6)
				MessageTooShort(response.Length, "DTCAndStatusRecord");
			DTC.HighByte = response[2];
			DTC.MiddleByte = response[3];
			DTC.LowByte = response[4];

			statusOfDTC = (DtcStatusByte)response[5];

			// Bytes from index 6 onward are copied unparsed; a 10-byte response gives 4
			// extended-data bytes, and a 6-byte response gives an empty array.
			ExtendedData = new byte[response.Length - 6];
			Array.Copy(response, 6, ExtendedData, 0, ExtendedData.Length);
		}
	}

	public class DTCExtendedDataRecordByDTCNumberConfirmParams : ExtendedDataConfirmParams
	{
		public DTCExtendedDataRecordByDTCNumberConfirmParams(AI ai, byte[] response) : base(ai, response, ReadDTCSubfunction.reportDTCExtendedDataRecordByDTCNumber)
		{
		}
	}

	public class MirrorMemoryDTCExtendedDataRecordByDTCNumberConfirmParams : ExtendedDataConfirmParams
	{
		public MirrorMemoryDTCExtendedDataRecordByDTCNumberConfirmParams(AI ai, byte[] response)
			: base(ai, response, ReadDTCSubfunction.reportMirrorMemoryDTCExtendedDataRecordByDTCNumber)
		{
		}
	}
}
