/*
 * Disposable source returning signal details, such as byte size, for a PID or a PPID number.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Tea2.Entities;
using Torronix.ApciPlus.Tea2.ValueRecord;

namespace Torronix.ApciPlus.Tea2.DataSource
{
	public interface ISignalSource : IDataSource, IDisposable
	{
		ISignalDetails GetPidDetails(short pid);

		ISignalDetails GetPpidDetails(short ppid);
	}
}
