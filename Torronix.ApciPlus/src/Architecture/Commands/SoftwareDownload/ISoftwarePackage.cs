using System.Collections.Generic;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
	/// <summary>
	/// Package programmed into one node, holding target, bootloader and software list.
	/// </summary>
	public interface ISoftwarePackage : IProgrammingPackage
	{
		/// <summary>
		/// Gets or sets the information about what to program.
		/// </summary>
		TargetNodeInfo TargetNodeInfo { get; set; }

		/// <summary>
		/// Bootloader that is programmed before the software.
		/// </summary>
		IBootloader Bootloader { get; set; }

		/// <summary>
		/// List of softwares to use, if Secondary bootloader is also present
		/// this is a sequence.
		/// </summary>
		IList<ISoftware> Softwares { get; set; }

		/// <summary>
		/// Gets or sets the part number for the software to be written.
		/// </summary>
		string HardwarePartNumber { get; set; }
	}
}
