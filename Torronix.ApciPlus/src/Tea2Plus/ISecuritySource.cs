/*
 * Disposable data source that returns LevelSecurityData keyed by string for a set of msws.
 */
namespace Torronix.ApciPlus.Tea2Plus
{
    using System;
    using System.Collections.Generic;
    using Torronix.ApciPlus.Architecture;

    public interface ISecuritySource : IDataSource, IDisposable
    {
        IDictionary<string, LevelSecurityData> GetSecurityData(IEnumerable<string> msws);
    }
}
