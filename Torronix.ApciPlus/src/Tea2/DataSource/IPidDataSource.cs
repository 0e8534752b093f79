/*
 * Disposable data source returning captions for any number of PID numbers passed as params.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Tea2.Entities;
using Torronix.ApciPlus.Tea2.ValueRecord;

namespace Torronix.ApciPlus.Tea2.DataSource
{
	public interface IPidDataSource : IDataSource, IDisposable
	{
		IPidCaptionResults GetPidCaptions(params short[] pidNumbers);
	}
}
