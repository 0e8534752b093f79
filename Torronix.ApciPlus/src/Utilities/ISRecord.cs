/*
 * Declares two hex record variants: a data record with a type byte, data access and range copying,
 * and a header record carrying a text Header.
 */
using System;

namespace Torronix.ApciPlus.Utilities
{
    internal interface ISDataRecord : IHexRecord
    {
        byte RecordType { get; }

        byte[] GetData();
        void Copy(byte[] target, Int32 targetIndex, Int32 sourceIndex, Int32 length);
    }

    internal interface ISHeaderRecord : IHexRecord
    {
        String Header { get; }
    }
}
