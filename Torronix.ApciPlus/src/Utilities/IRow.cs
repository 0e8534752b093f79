/*
 * A row that renders itself as a string from an untyped format argument.
 */
using System;

namespace Torronix.ApciPlus.Utilities
{
    using System;

    internal interface IRow
    {
        String Format(Object format);
    }
}
