using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
	/// <summary>
	/// Logical targets for the data element.
	/// </summary>
	[Flags]
	public enum AudienceFlags
	{
		/// <summary>
		/// No flags.
		/// </summary>
		None = 0x00,
		/// <summary>
		/// Only reachable from development environments such as ABT.
		/// </summary>
		Development = 0x01,
		/// <summary>
		/// Only reachable when in dealer mode.
		/// </summary>
		Manufacturing = 0x02,
		/// <summary>
		/// Only reachable when in odb mode.
		/// </summary>
		Aftermarket = 0x04,
		/// <summary>
		/// Only reachable through on board diagnostics.
		/// </summary>
		LegislatedODB = 0x08
	}
}
