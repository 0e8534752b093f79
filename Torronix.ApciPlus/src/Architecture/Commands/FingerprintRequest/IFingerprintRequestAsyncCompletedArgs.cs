/*
 * Completion data for a fingerprint request, carrying the fingerprint results together with
 * cancellation, error and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.FingerprintRequest
{
	public interface IFingerprintRequestAsyncCompletedArgs
	{
		IFingerprintResults FingerprintResults { get; }

		bool Cancelled { get; }

		Exception Error { get; }

		object UserState { get; }
	}
}
