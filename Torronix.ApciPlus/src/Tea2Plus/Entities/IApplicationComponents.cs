/*
 * Indexed, enumerable collection of application components that also carries one exception and the
 * raw message bytes for the whole set.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IApplicationComponents : IEnumerable<IApplicationComponent>
    {
        Exception Exception { get; }
        Int32 Count { get; }
		Byte[] MessageData { get; }

        IApplicationComponent this[Int32 i] { get; }
    }
}
