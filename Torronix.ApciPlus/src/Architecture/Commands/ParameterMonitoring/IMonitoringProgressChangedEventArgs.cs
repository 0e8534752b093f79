/*
 * Maps each changed parameter to its sample; as dictionary keys, parameters are matched by
 * IParameter equality.
 */
using Torronix.ApciPlus.Architecture.Entities;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring
{
	public interface IMonitoringProgressChangedEventArgs
	{
		Dictionary<IParameter, MonitorSample> ChangedValues { get; }

		int ProgressPercentage { get; }

		object UserState { get; }
	}
}
