/*
 * Completion data for parameter monitoring; the result, named Histories, is an
 * IParameterMonitoringResult, with cancellation, error and user state.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring
{
	public interface IMonitoringAsyncCompletedEventArgs
	{
        IParameterMonitoringResult Histories { get; }

		bool Cancelled { get; }

		Exception Error { get; }

		object UserState { get; }
	}
}
