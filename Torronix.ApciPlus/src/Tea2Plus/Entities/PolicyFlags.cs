using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
	/// <summary>
	/// Combinable bits; a value can hold several, such as 0x01 | 0x02 = 0x03.
	/// </summary>
	[Flags]
	[Serializable]
	public enum PolicyFlags
	{
		/// <summary>
		/// None of the bits below are set.
		/// </summary>
		NoFlags = 0,

		/// <summary>
		/// The policy of a parameter whose metadata names no flags (same as NoFlags).
		/// </summary>
		Default = NoFlags,

		/// <summary>
		/// Tells if the ecu shall report updates when this item is changed after
		/// it has been reported the first time.
		/// </summary>
		ReportUpdates = 0x01,

		/// <summary>
		/// The value can be monitored: the ecu reports its updates (same bit as ReportUpdates).
		/// </summary>
		IsMonitorable = ReportUpdates,

		/// <summary>
		/// Tells if the ecu should report the value for this element.
		/// It is possible to set this flag even if the ecu doesn't data instances 
		/// for all occurrences.
		/// 
		/// In that case missing data instances are reported as default values.
		/// </summary>
		ReportValue = 0x02,

		/// <summary>
		/// Tells if an array data element shall be treated as if all occurrences
		/// are one big occurrence.
		/// 
		/// This flag can be for values types such as uint8, int16 etc but not to structures.
		/// </summary>
		SumAllOccurrences = 0x04,

		/// <summary>
		/// <para>Telss that the value may not be used in safety critical functions.</para>
		/// </summary>
		NotChecked = 0x08,

		/// <summary>
		/// <para>Tells that the value is used only internally in the ECU.</para>
		/// <para>This behavior is by design.</para>
		/// </summary>
		NotIncludedInDownloadable = 0x10,

		/// <summary>
		/// <para>A parameter can have a configurable based on other parameters.</para>
		/// </summary>
		Configurable = 0x20,

		/// <summary>
		/// Parameter value will be stored between power ups.
		/// </summary>
		PersistValue = 0x40,

		/// <summary>
		/// Parameter is always available as physical value.
		/// </summary>
		ValueAvailableImmediately = 0x80,

		/// <summary>
		/// <para>
		/// This parameters shall be transfered from the node it is located in to
		/// a new node if it is replaced.
		/// </para>
		/// <para>
		/// This concept is for example used on IP modules where a long term memory 
		/// is using this to transfer logs and ids between HDUs.
		/// </para>
		/// </summary>
		TransferAtReplaceECU = 0x100,

		/// <summary>
		/// The parameter is transferred to a replacing node (same bit as TransferAtReplaceECU).
		/// </summary>
		Transferable = TransferAtReplaceECU,
		
		/// <summary>
		/// This flag indicates that writing of a singel value can be made in the 
		/// vector of values naturally defined by the writeData-property.
		/// 
		/// For example the MSE PPosTab and BatteryLimits data element.
		/// </summary>
		ElementwiseAssignmentAllowed = 0x200,

		/// <summary>
		/// Indicates if an update of the parameter value can be made over-the-air (SMS) remotely anytime, even when vehicle is running.
		/// </summary>
		RemoteUpdateAllowedAnytime = 0x400,

		/// <summary>
		/// Flags that the post processing attribute is set for this parameter.
		/// </summary>
		PostProcessingRuleFlag = 0x10000
	}
}
