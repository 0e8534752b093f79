/*
 * Restricts a parameter request to one access type, either address-based or DID-based, and writes
 * and parses itself as "ParameterRequestAccessTypeFilter(Type)". Every instance, whether built
 * directly, cloned or parsed, passes through the constructor's check, so the stored value is
 * always one of those two.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;

namespace Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest
{
    using ValueRecord = Torronix.ApciPlus.Architecture.ValueRecord;

    [Serializable]
    public class ParameterRequestAccessTypeFilter : ITea2PlusParameterFilter
    {
        private readonly ValueRecord.ParameterAccessType accessType;

        /// <summary>
        /// Constructor which initializes the filter with a property list
        /// </summary>
        public ParameterRequestAccessTypeFilter(ValueRecord.ParameterAccessType accessType)
        {
            // Any other ParameterAccessType value is rejected before the field is set, so a filter
            // never holds it.
            if (accessType != ValueRecord.ParameterAccessType.AddressParameter &&
                accessType != ValueRecord.ParameterAccessType.DIDParameter)
            {
                throw new ArgumentOutOfRangeException(
                    "Value of accessType can only be AddressParameter or DIDParameter");
            }
            
            this.accessType = accessType;
        }

        public ValueRecord.ParameterAccessType AccessType
        {
            get { return accessType; }
        }

        object IFilter.Clone()
        {
            return Clone();
        }

        public ParameterRequestAccessTypeFilter Clone()
        {
            return new ParameterRequestAccessTypeFilter(accessType);
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", GetType().Name, AccessType);
        }

        public static IFilter Parse(string expressionString)
        {
            var index = expressionString.IndexOf('(');
            ValueRecord.ParameterAccessType accessType;
            // The text between the first '(' and the trailing ')' is read as an enum name,
            // ignoring case. When it does not parse, accessType is left at its default and the
            // constructor's check decides whether that value is allowed.
            Enum.TryParse(expressionString.Substring(index + 1).TrimEnd(')'), true, out accessType);

            return new ParameterRequestAccessTypeFilter(accessType);
        }
    }
}
