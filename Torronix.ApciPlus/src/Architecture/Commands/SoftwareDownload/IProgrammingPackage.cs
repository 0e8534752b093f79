using System;

namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
	/// <summary>
	/// Package that is programmed into one control unit; dispose it once programming is finished.
	/// </summary>
	public interface IProgrammingPackage : IDisposable
	{
		/// <summary>
		/// Gets how programming is to be done, if other than the default
		/// is to be used. Doip or Can
		/// </summary>
		PackageProgrammingTimeouts PackageProgrammingTimeouts { get; }

		/// <summary>
		/// Null means no choice is made here and the default transport is used.
		/// </summary>
		bool? DoipEnabled { get; }

		/// <summary>
		/// Gets or sets the response to the TesterPresentMessage sent with the call
		/// to SecurityRequest in Breeze OnVeicle. 
		/// </summary>
		object SecurityData { get; set; }

		/// <summary>
		/// Optional second stage loader that is sent before the software.
		/// </summary>
		ISoftware SecondaryBootloader { get; set; }

		/// <summary>
		/// Gets the total upload size limit or maximum request message length.
		/// </summary>
		long TotalSize { get; }

		/// <summary>
		/// Gets the total size of the software to be downloaded, could be
		/// more than 4GB.
		/// </summary>
		long TotalSoftwareSize { get; }

		/// <summary>
		/// Gets the lowest address to program.
		/// </summary>
		uint LowSoftwareAddress { get; }

		/// <summary>
		/// Highest address to program; together with LowSoftwareAddress it gives the address range.
		/// </summary>
		uint HighSoftwareAddress { get; }
		/// <summary>
		/// Gives an estimate of how long validation of the software takes.
		/// </summary>
		ISoftwareProcessingTime SoftwareValidationTime { get; }
	}
}
