/*
 * Formats lists of codes and other texts for the API log and for ToString of the parameter
 * collections, as "[a, b, c]", optionally preceded by a name and the number of items.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Architecture.Entities
{
    internal static class ApiLogger
    {
        /// <summary>
        /// For example "[A, B]".
        /// </summary>
        internal static string Format(IEnumerable<string> items)
        {
            return "[" + string.Join(", ", items) + "]";
        }

        /// <summary>
        /// For example "requested (2): [A, B]".
        /// </summary>
        internal static string FormatWithCount(string name, IEnumerable<string> items)
        {
            List<string> list = items.ToList();
            return $"{name} ({list.Count}): {Format(list)}";
        }
    }
}
