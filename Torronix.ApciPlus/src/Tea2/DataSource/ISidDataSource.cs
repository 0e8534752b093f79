/*
 * Disposable SID caption source: one caption for a MID and SID, or many for one MID.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Tea2.DataSource
{    
    public interface ISidDataSource : IDataSource, IDisposable
    {
		string GetSidCaption(byte mid, short sid);

		ISidCaptionResults GetSidCaptionsForMid(byte mid, params short[] sidNumbers);
    }
}
