using System.Collections.Generic;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a Struct value record.
    /// </summary>    
    public interface IStructRecord : IValueRecord, IEnumerable<IStructMemberRecord>
    {
        /// <summary>
        /// Gets a dictionary of all members in the structure
        /// There are no guarantees concerning the order of the members
        /// </summary>
        IDictionary<string, IStructMemberRecord> Members { get; }

        /// <summary>
        /// Gets The IStructMemberRecord corresponding to the specified member name.
        /// </summary>
        /// <param name="name">Name of the member in the Struct</param>
        /// <returns></returns>
        IStructMemberRecord this[string name] { get; }

        /// <summary>
        /// Gets the IStructMemberRecord at the specified index.
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        IStructMemberRecord this[int index] { get; }

        /// <summary>
        /// Gets a count of all members in the struct.
        /// </summary>
        int Count { get; }
    }

    /// <summary>
    /// Builds a struct member by member. Each Add method appends a member of one record kind and
    /// returns that member's builder for further setup. Enumerating the builder yields the member
    /// builders.
    /// </summary>
    internal interface IStructRecordBuilder : IValueRecordBuilder, IEnumerable<IValueRecordBuilder>
    {
        IScalarRecordBuilder AddScalarMember(string name1, ITextPropertyValue text);
        IEnumRecordBuilder AddEnumMember(string name1, ITextPropertyValue text);
        IStringRecordBuilder AddStringMember(string name1, ITextPropertyValue text);
        IBitFieldRecordBuilder AddBitFieldMember(string name1, ITextPropertyValue text);
        IStructRecordBuilder AddStructMember(string name1, ITextPropertyValue text);
        IArrayRecordBuilder AddArrayMember(string name1, ITextPropertyValue text);
        IBlobRecordBuilder AddBlobMember(string name1, ITextPropertyValue text);
        IBoolRecordBuilder AddBooleanMember(string name1, ITextPropertyValue text);
        /// <summary>
        /// Removes a member by its text property. RemoveAll removes every member.
        /// </summary>
        void Remove(ITextPropertyValue name);
        void RemoveAll();
    }
}
