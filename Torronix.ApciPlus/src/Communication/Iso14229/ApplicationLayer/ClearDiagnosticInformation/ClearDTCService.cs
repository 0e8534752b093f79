/*
 * Builds the ClearDiagnosticInformation request as SI followed by three DTC group bytes, and tags
 * its confirmation with the ClearDiagnosticInformationResponse identifier.
 */
#region Using Directives

using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

#endregion

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ClearDiagnosticInformation
{
	public class RequestParams : BaseRequestParams
	{
		public byte GroupOfDTCHighByte;
		public byte GroupOfDTCMiddleByte;
		public byte GroupOfDTCLowByte;

		/// <summary>
		/// Byte order is fixed as high, middle, low, so any group value gives exactly four bytes.
		/// </summary>
		public override byte[] GetMessage(byte SI)
		{
			return new byte[] { SI, GroupOfDTCHighByte, GroupOfDTCMiddleByte, GroupOfDTCLowByte };
		}
	}

	public class ConfirmParams : BaseConfirmParams
	{
		public ConfirmParams(AI ai, Result result, byte? subFunction) : 
			base(ai, (byte)ServiceIdentifier.ClearDiagnosticInformationResponse, result, subFunction)
		{
		}
	}
}
