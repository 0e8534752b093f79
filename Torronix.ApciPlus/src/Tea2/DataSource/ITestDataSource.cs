/*
 * Disposable data source that returns test information for a given TEA2 node.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.ApciWrapper.ApciDb;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface ITestDataSource: IDataSource, IDisposable
    {
        TestInfo GetTestInfo(ITea2Node node);
    }
}
