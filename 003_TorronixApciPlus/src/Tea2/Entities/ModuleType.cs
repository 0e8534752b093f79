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
	}
}
