using System;

namespace Torronix.ApciPlus.Architecture.Commands.FingerprintRequest
{
	public interface IFileTransferProgressChangedArgs
	{
		/// <summary>
		/// Progress of current operation 0-10 000 parts. (Might be used instead of progress percentage.)
		/// </summary>
		int ProgressPartsPerTenThousand { get; }

		/// <summary>
		/// Coarser view of the same progress: 10 000 parts equal 100 percent, so 2 500 parts is 25
		/// percent.
		/// </summary>
		int ProgressPercentage { get; }

		object UserState { get; }
	}
}
