/*
 * A struct member pairs an identifier and a caption with the value record that describes the
 * member's layout. Equality and hashing use only the identifier and the value record, so members
 * that differ just in caption compare equal.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    [Serializable]
    internal class StructMemberRecord : IStructMemberRecord
    {
        /// <summary>
        /// Shows the typed internal ValueRecord to interface callers as an IValueRecord.
        /// </summary>
        IValueRecord IStructMemberRecord.ValueRecord
        {
            get { return ValueRecord; }
        }

        internal Tea2PlusValueRecord ValueRecord { get; set; }
        public string Identifier { get; internal set; }
        internal TextPropertyValue caption;
        public string Caption
        {
            get
            {
                return caption.ToString();
            }
        }

        [Newtonsoft.Json.JsonConstructor]
        internal StructMemberRecord(Tea2PlusValueRecord value, string identifier, TextPropertyValue caption)
        {
            ValueRecord = value;
            Identifier = identifier;
            this.caption = caption;
        }

        /// <summary>
        /// Any object that is not a StructMemberRecord, null included, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as StructMemberRecord;

            if (other == null)
            {
                return false;
            }

            return this.Identifier.Equals(other.Identifier) 
                && this.ValueRecord.Equals(other.ValueRecord);
        }

        /// <summary>
        /// XORs the same two parts that Equals compares, keeping the hash consistent with equality.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;

            result ^= this.Identifier.GetHashCode();
            result ^= this.ValueRecord.GetHashCode();

            return result;
        }
    }
}
