using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a value record for enumeration. ValidateInput is guaranteed to give OK or IllegalEnumValue for any EnumRecord
    /// </summary>
    public interface IEnumRecord : IPrimitiveRecord, IValueRecord
    {
        /// <summary>
        /// Default Caption for this EnumRecord
        /// </summary>
        string Caption { get; }

        /// <summary>
        /// Gets the string identifier of an EnumRecord.
        /// </summary>
        string Identifier { get; }
        /// <summary>
        /// Table of caption and identifier by value.
        /// The collection returned is for explorative use only, since it is not guaranteed to be complete.
        /// </summary>
        IDictionary<PrimitiveValue, IdentifierAndCaption> EnumIdentifierAndCaptions { get; }
        /// <summary>
        /// Table of enum values by identifier.
        /// Equivalent to creating a tag list, which can be used for verifying input to an EnumRecord.
        /// The collection returned is for explorative use only, since it is not guaranteed to be complete.
        /// </summary>
        IDictionary<string, PrimitiveValue> EnumValuesByIdentifier { get; }
        /// <summary>
        /// Gets the Caption for this EnumRecord.
        /// </summary>
        ITextPropertyValue Name { get; }
    }

    //This interface shall not be exposed outside the database layer  to avoid inconsistent modifications
    internal interface IEnumRecordBuilder : IPrimitiveRecordBuilder
    {
        /// <summary>
        /// The builder sets the enum's global id and name, and fills its value table one entry at a
        /// time.
        /// </summary>
        string GlobalId { get; set; }
        /// <summary>
        /// Each entry maps a value to its caption and identifier. ClearEnumValues empties the table
        /// before it is refilled.
        /// </summary>
        void AddEnumValue(PrimitiveValue value, ITextPropertyValue caption, string identifier);
        ITextPropertyValue Name { get; set; }
        void ClearEnumValues();
    }
    
}
