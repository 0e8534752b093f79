/*
 * Completion data for a file transfer, declared in the FingerprintRequest namespace, with results,
 * cancellation, error and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.FingerprintRequest
{
	public interface IFileTransferAsyncCompletedArgs
	{
		IFileTransferResults Results { get; }

		bool Cancelled { get; }

		Exception Error { get; }

		object UserState { get; }
	}
}
