/*
 * Progress data for a fault count request, carrying a list of entries that each hold a node id.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
	public interface IFaultCountRequestProgressChangedArgs
	{
		IList<IFaultCount> FaultCounts { get; }

		int ProgressPercentage { get; }

		object UserState { get; }
	}
}
