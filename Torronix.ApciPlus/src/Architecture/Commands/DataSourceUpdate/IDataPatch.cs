/*
 * A data patch exposes only an enumerable of message entries, with no setter.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.DataUpdatePackage;

namespace Torronix.ApciPlus.Architecture.Commands.DataSourceUpdate
{
    public interface IDataPatch
    {
        IEnumerable<IMessageEntry> Messages { get; }
    }
}
