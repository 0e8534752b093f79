/*
 * Decodes three snapshot-related read-DTC responses, each constructor first comparing response[1]
 * with its report subfunction. The identification response becomes an array of DTC and record
 * number pairs, while the two record responses keep everything after their fixed header as raw
 * snapshot bytes.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation
{
	public class DTCSnapshotIdentificationConfirmParams : ConfirmParams
	{
		public DTCAndSnapshotRecordNumber[] DtcAndSnapshotRecordNumbers;

		public DTCSnapshotIdentificationConfirmParams(AI ai, byte[] response) : base(ReadDTCSubfunction.reportDTCSnapshotIdentification, ai)
		{
			if (((byte)reportType) != response[1])
			{
				MessageContentInvalid(string.Format("Subfunction mismatch. Expected: {0}, actual: {1}.", reportType, response[1]));
			}
			// Records are four bytes from index 2, three DTC bytes then the record number; a
			// 14-byte response gives three records.
			if ((response.Length - 2) % 4 != 0)
				MessageContentInvalid(string.Format("Bad message length. Incomplete DTC and record number."));
			int noOfRecords = (response.Length - 2) / 4;
			DtcAndSnapshotRecordNumbers = new DTCAndSnapshotRecordNumber[noOfRecords];
			for (int i = 0; i < noOfRecords; i++)
			{
				DtcAndSnapshotRecordNumbers[i].DTC.HighByte = response[2 + (i * 4)];
				DtcAndSnapshotRecordNumbers[i].DTC.MiddleByte = response[2 + (i * 4) + 1];
				DtcAndSnapshotRecordNumbers[i].DTC.LowByte = response[2 + (i * 4) + 2];
				DtcAndSnapshotRecordNumbers[i].DTCSnapshotRecordNumber = response[2 + (i * 4) + 3];
			}
		}
	}

	public class DTCSnapshotRecordByDTCNumberConfirmParams : ConfirmParams
	{
		public Dtc DTC;
		public DtcStatusByte statusOfDTC;
		public byte[] SnapshotData;

		public DTCSnapshotRecordByDTCNumberConfirmParams(AI ai, byte[] response) 
			: base(ReadDTCSubfunction.reportDTCSnapshotRecordByDTCNumber, ai)
		{
			if (((byte)reportType) != response[1])
			{
				MessageContentInvalid(string.Format("Subfunction mismatch. Expected: {0}, actual: {1}.", reportType, response[1]));
			}
			if (response.Length < 6)
				MessageTooShort(response.Length, "DTCAndStatusRecord");
			DTC.HighByte = response[2];
			DTC.MiddleByte = response[3];
			DTC.LowByte = response[4];

			statusOfDTC = (DtcStatusByte)response[5];

			// The header is SI, subfunction, three DTC bytes and status, so a 9-byte response
			// leaves 3 snapshot bytes copied from index 6, and exactly 6 bytes leaves an empty
			// array.
			SnapshotData = new byte[response.Length - 6];
			Array.Copy(response, 6, SnapshotData, 0, SnapshotData.Length);
		}
	}

	public class DTCSnapshotRecordByRecordNumberConfirmParams : ConfirmParams
	{
		public byte[] SnapshotData;

		public DTCSnapshotRecordByRecordNumberConfirmParams(AI ai, byte[] response) 
			: base(ReadDTCSubfunction.reportDTCSnapshotRecordByRecordNumber, ai)
		{
			if (((byte)reportType) != response[1])
			{
				MessageContentInvalid(string.Format("Subfunction mismatch. Expected: {0}, actual: {1}.", reportType, response[1]));
			}
			if (response.Length < 3)
				MessageTooShort(response.Length, "DTCSnapshotRecordNumber");

			// Copying starts at index 2, so the record number byte becomes the first byte of
			// SnapshotData rather than a separate field; a 5-byte response gives 3 bytes.
			SnapshotData = new byte[response.Length - 2];
			Array.Copy(response, 2, SnapshotData, 0, SnapshotData.Length);
		}
	}
}
