/*
 * Describes one text column by width and alignment; default alignment is Left.
 */
using System;

namespace Torronix.ApciPlus.Utilities
{
    using System;

    internal struct ColumnFormat
    {
        public Int32 Width;
        public TextAlign TextAlign;
    }

    internal enum TextAlign
    {
        Left,
        Right
    }
}
