/*
 * Two values kept together, e.g. an MSW part number and a node family. ToString prints them
 * comma-separated.
 */
using System;

namespace Torronix.ApciPlus.Utilities
{
    [Serializable]
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; private set; }

        public TSecond Second { get; private set; }

        public override string ToString()
        {
            return string.Format("{0},{1}", First, Second);
        }
    }
}
