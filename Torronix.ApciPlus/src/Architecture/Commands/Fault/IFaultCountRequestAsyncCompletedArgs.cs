/*
 * Completion data for a fault count request: the count results, cancellation, error and user
 * state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
	public interface IFaultCountRequestAsyncCompletedArgs
	{
		IFaultCountResults FaultCountResults { get; }

		bool Cancelled { get; }

		Exception Error { get; }

		object UserState { get; }
	}
}
