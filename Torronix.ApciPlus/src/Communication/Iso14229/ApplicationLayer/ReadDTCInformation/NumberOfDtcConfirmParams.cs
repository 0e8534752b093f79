/*
 * Three response types that add no fields or checks of their own; each forwards the AI and raw
 * response to NumberOfDTCConfirmParams along with its own report subfunction.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation
{
	public class NumberOfDTCBySeverityMaskRecordConfirmParams : NumberOfDTCConfirmParams
	{
		/// <summary>
		/// The subfunction passed here is the only thing that sets this class apart from its two
		/// siblings.
		/// </summary>
		public NumberOfDTCBySeverityMaskRecordConfirmParams(AI ai, byte[] response) 
			: base(ai, response, ReadDTCSubfunction.reportNumberOfDTCBySeverityMaskRecord)
		{
		}
	}

	public class NumberOfMirrorMemoryDTCByStatusMaskConfirmParams : NumberOfDTCConfirmParams
	{
		public NumberOfMirrorMemoryDTCByStatusMaskConfirmParams(AI ai, byte[] response) 
			: base(ai, response, ReadDTCSubfunction.reportNumberOfMirrorMemoryDTCByStatusMask)
		{
		}
	}

	public class NumberOfEmissionsRelatedOBDDTCByStatusMaskConfirmParams : NumberOfDTCConfirmParams
	{
		public NumberOfEmissionsRelatedOBDDTCByStatusMaskConfirmParams(AI ai, byte[] response) 
			: base(ai, response, ReadDTCSubfunction.reportNumberOfEmissionsRelatedOBDDTCByStatusMask)
		{
		}
	}
}
