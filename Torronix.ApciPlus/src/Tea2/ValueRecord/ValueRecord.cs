/*
 * Tea2 value record contract tied to one Tea2Parameter; IBitFieldMemberable adds a Clone that
 * takes a DataStorage.
 */
using System;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    internal interface ValueRecord : IValueRecord, IEquatable<IValueRecord>, IImportExportParameterValueRecord
    {
        Torronix.ApciPlus.Tea2.Tea2Parameter Parameter { get; set; }
    }

    internal interface IBitFieldMemberable : ValueRecord
    {
        IBitFieldMemberable Clone(DataStorage storage);
    }
}
