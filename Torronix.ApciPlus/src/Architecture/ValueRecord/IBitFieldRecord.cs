using System.Collections.Generic;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a BitField member in an ECU memory area
    /// </summary>
    public interface IBitFieldRecord : IValueRecord, IEnumerable<IBitFieldMemberRecord>
    {
        /// <summary>
        /// Gets the members in a dictionary with caption as key.
        /// There are no guarantees concerning the order of the members
        /// </summary>
        IDictionary<string, IBitFieldMemberRecord> Members { get; }

        /// <summary>
        /// Gets the member of the specified caption.
        /// </summary>
        /// <param name="name">Caption of the member</param>
        IBitFieldMemberRecord this[string name] { get; }        
        /// <summary>
        /// Gets the value of the BitField.
        /// </summary>
        ulong BitField { get; }
        /// <summary>
        /// Gets the size of the BitField.
        /// </summary>
        int Size { get; }
    }

    //This interface shall not be exposed outside the database layer  to avoid inconsistent modifications
    internal interface IBitFieldRecordBuilder : IValueRecordBuilder, IEnumerable<IEnumRecordBuilder>
    {
        /// <summary>
        /// Storage size of the whole bit field. Every member's start bit plus size must fit inside
        /// it.
        /// </summary>
        int DataSize { get; set; }

        /// <summary>
        /// Adds a member that occupies size bits starting at startbit, counted from the right so
        /// that bit 0 is the least significant bit. It returns the enum builder that receives the
        /// member's values. For example, startbit 4 with size 4 covers bits 4 to 7.
        /// </summary>
        IEnumRecordBuilder AddRecordAndEnumeration(string identifier, ITextPropertyValue text, int startbit, int size);
        /// <summary>
        /// Removes a single member by its name. RemoveAll clears every member.
        /// </summary>
        void Remove(string name);
        void RemoveAll();
    }
    
}
