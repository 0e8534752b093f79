namespace Torronix.ApciPlus.Tea2.Entities
{
	/// <summary>
	/// Kinds of hardware, software and data-set parts in an ECU identification.
	/// </summary>
	public enum ModuleType
	{
		subHW,
		subSW,
		subDst,
		bootSw,
		CSW,
		subCSW,
		HW,
		MSW,
		DS1,
		DS2,
		/// <summary>
		/// APC unit
		/// </summary>
		APC,
		/// <summary>
		/// CEID unit
		/// </summary>
		CEID,
		/// <summary>
		/// IEB unit
		/// </summary>
		IEB,
		/// <summary>
		/// IECU unit
		/// </summary>
		IECU,
		/// <summary>
		/// ECU hardware (carries the node's serial number)
		/// </summary>
		ECU,
		/// <summary>
		/// USL hardware (carries the node's serial number)
		/// </summary>
		USL,
		/// <summary>
		/// UTAC unit
		/// </summary>
		UTAC,
		/// <summary>
		/// IDEC unit
		/// </summary>
		IDEC,
		/// <summary>
		/// FCU unit
		/// </summary>
		FCU,
		/// <summary>
		/// VECU unit
		/// </summary>
		VECU,
	}
}
