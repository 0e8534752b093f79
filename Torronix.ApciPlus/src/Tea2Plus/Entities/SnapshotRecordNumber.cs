namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    /// <summary>
    ///   Enumerator that specifies which type of snapshot to retrieve, see ISO 14229-1, Annex D
    /// </summary>
    public enum SnapshotRecordNumber
    {
        /// <summary>
        /// Snapshot record that is stored when a fault is confirmed.
        /// </summary>
        StoredWhenConfirmed = 0x10,

        /// <summary>
        /// Snapshot record that is stored at prefailed.
        /// </summary>
        StoredAtPrefailed = 0x20,

        /// <summary>
        /// The snapshot record number is disregarded when determining what data, from the set of all possible candidate
        /// monitored data elements, should be monitored in this snapshot.
        /// </summary>
        All = 0xFF,

        /// <summary>
        /// Other name of All.
        /// </summary>
        AllSnapshotData = All
    }
}
