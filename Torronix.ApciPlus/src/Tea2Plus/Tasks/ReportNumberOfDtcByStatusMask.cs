/*
 * Builds an ISO 14229 ReadDTCInformation request that carries a DTC status mask and runs it as a
 * base-class task. Both constructors pass a request from CreateParameters, plus a priority, to the
 * base task.
 */
namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
	using Torronix.ApciPlus.Utilities;
	using Torronix.ApciPlus.Communication.ApplicationLayerBase;
	using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
	using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation;
	using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;

	internal class ReportNumberOfDtcByStatusMask : ReportNumberOfDtcTask
	{
		internal ReportNumberOfDtcByStatusMask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, DtcStatusByte statusMask, int priority) : base(appLayer, CreateParameters(sa, ta, taType, statusMask), priority)
		{ }

		/// <summary>
		/// Byte addresses widen to ushort, so an address of 0x10 becomes 0x0010. This overload also
		/// passes a feedback delegate to the base task.
		/// </summary>
		internal ReportNumberOfDtcByStatusMask(IDiagnosticServices appLayer, byte sa, byte ta, TAType taType, DtcStatusByte statusMask, FeedbackDelegate feedback, int priority) : base(appLayer, CreateParameters(sa, ta, taType, statusMask), feedback, priority)
		{ }

		/// <summary>
		/// Each call returns a new request, so tasks never share one.
		/// </summary>
		internal static RequestNumberOfDTCByStatusMask CreateParameters(ushort sa, ushort ta, TAType taType, DtcStatusByte statusMask)
		{
			var parameters = new RequestNumberOfDTCByStatusMask();
			parameters.AddressInfo = new AI(sa, ta, taType);
			parameters.DTCStatusMask = statusMask;
			return parameters;
		}
	}
}
