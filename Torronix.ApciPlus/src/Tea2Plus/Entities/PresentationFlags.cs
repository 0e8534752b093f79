using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
	/// <summary>
	/// Bitflags for noting details about presentation of an item in different tools.
	/// </summary>
	[Serializable]
	[Flags]
	public enum PresentationFlags
	{
		/// <summary>
		/// None of the bits below are set; editable bits use the low nibble and visible bits use
		/// the next one.
		/// </summary>
		NoFlags = 0,
		/// <summary>
		/// Presentation flag for OtD tool that it is possible to view the value and edit it.
		/// </summary>
		OtDToolEditable = 0x01,
		/// <summary>
		/// Presentation flag for the DtR tool that it is possible to view the value and edit it.
		/// </summary>
		DtRToolEditable = 0x02,
		/// <summary>
		/// Presentation flag for the PD tool that it is possible to view the value and edit it.
		/// </summary>
		PDToolEditable = 0x04,
		/// <summary>
		/// Presentation flag for OtD tool that it is possible to view the value.
		/// </summary>
		OtDToolVisible = 0x10,
		/// <summary>
		/// Presentation flag for the DtR tool that it is possible to view the value.
		/// </summary>
		DtRToolVisible = 0x20,
		/// <summary>
		/// Presentation flag for the PD tool that it is possible to view the value.
		/// </summary>
		PDToolVisible = 0x40
	}
}
