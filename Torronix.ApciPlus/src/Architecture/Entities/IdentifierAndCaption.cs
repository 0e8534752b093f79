/*
 * Pairs a required string identifier with a text property value used as its caption. The
 * constructor rejects nulls through Check.NotNull. Caption calls ToString on the value each time
 * it is read. Equality and hashing both use the identifier and the caption value object, not the
 * rendered text.
 */
using System;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Entities
{
    [Serializable]
    public class IdentifierAndCaption
    {
        /// <summary>
        /// A single logger shared by all instances and handed to the null checks in the
        /// constructor.
        /// </summary>
        static DoubleLog log = new DoubleLog(typeof(IdentifierAndCaption));

        public string Identifier { get; private set; }

        public string Caption { get { return CaptionPropertyValue.ToString(); } }

        internal ITextPropertyValue CaptionPropertyValue { get; private set; }

        public IdentifierAndCaption(string identifier, ITextPropertyValue caption)
        {
            Check.NotNull.Require(log, identifier, "identifier");
            Check.NotNull.Require(log, caption, "caption");
            Identifier = identifier;
            CaptionPropertyValue = caption;
        }

        public bool Equals(IdentifierAndCaption other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.Identifier, Identifier) && Equals(other.CaptionPropertyValue, CaptionPropertyValue);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so an instance of a subclass never equals an
            // IdentifierAndCaption.
            if (obj.GetType() != typeof(IdentifierAndCaption)) return false;
            return Equals((IdentifierAndCaption)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies the identifier hash by 397, then applies XOR with the caption hash;
                // unchecked lets the product wrap. Null yields 0, although the constructor already
                // forbids nulls.
                return (Identifier != null ? Identifier.GetHashCode() : 0) * 397 ^ (CaptionPropertyValue != null ? CaptionPropertyValue.GetHashCode() : 0);
            }
        }
    }
}
