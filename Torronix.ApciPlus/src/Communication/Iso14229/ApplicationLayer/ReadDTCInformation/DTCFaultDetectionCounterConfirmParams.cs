/*
 * Decodes the reportDTCFaultDetectionCounter response into an array of DTC and counter pairs,
 * after checking the echoed subfunction at index 1.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation
{
	public class DTCFaultDetectionCounterConfirmParams : ConfirmParams
	{
		public DTCandCounter[] DTCFaultDetectionCounterRecord;

		public DTCFaultDetectionCounterConfirmParams(AI ai, byte[] response) 
			: base(ReadDTCSubfunction.reportDTCFaultDetectionCounter, ai)
		{
			if (((byte)reportType) != response[1])
			{
				MessageContentInvalid(string.Format("Subfunction mismatch. Expected: {0}, actual: {1}.", reportType, response[1]));
			}

			// Each record is four bytes after the two header bytes, three DTC bytes then the
			// counter; a 10-byte response gives two records starting at indexes 2 and 6, and no
			// tail gives an empty array.
			if ((response.Length - 2) % 4 != 0)
				MessageContentInvalid(string.Format("Bad message length. Incomplete DTCFaultDetectionCounterRecord."));
			int noOfRecords = (response.Length - 2) / 4;
			DTCFaultDetectionCounterRecord = new DTCandCounter[noOfRecords];
			for (int i = 0; i < noOfRecords; i++)
			{
				DTCFaultDetectionCounterRecord[i].DTC.HighByte = response[2 + (i * 4)];
				DTCFaultDetectionCounterRecord[i].DTC.MiddleByte = response[2 + (i * 4) + 1];
				DTCFaultDetectionCounterRecord[i].DTC.LowByte = response[2 + (i * 4) + 2];
				DTCFaultDetectionCounterRecord[i].DTCFaultDetectionCounter = response[2 + (i * 4) + 3];
			}
		}
	}
}
