using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    /// <summary>
    /// A value record whose storage size is worked out from its layout.
    /// </summary>
    public interface IValueRecordSizeFromLayout : IValueRecord
    {
        /// <summary>
        /// Calculates, from the backing layout data, the storage size required for the data in the backing layout.
        /// </summary>
        int StorageSize { get; }

        /// <summary>
        ///   Calculates from the given backing layout data, the storage size required for the data in this record.
        /// </summary>
        /// <param name="dataLayout">The <see cref="DataLayout">layout</see> that should be calculated.</param>
        /// <returns>
        ///   The size of the given layout. This means that each primitive <see cref="DataValue">data value</see> will be
        ///   treated according to its calculatedBitSize.
        ///   Bitoperations will be calculated to take only the needed bits from the primitive values.
        ///   Data in <see cref="DataLayout">layout</see> will be byte aligned.
        /// </returns>
        int CalculateStorageSize(DataLayout dataLayout);

        /// <summary>
        /// Marks the top record of a nested layout.
        /// </summary>
        bool IsRootRecord { get; }
    }
}
