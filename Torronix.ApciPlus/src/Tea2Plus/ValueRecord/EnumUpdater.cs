/*
 * Removes enum values that the controller does not support from enum value records. It walks into
 * struct members and array element types so that nested enums are pruned too. Supported
 * identifiers are looked up by the enum's GlobalId.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.ValueRecord;
using System.Linq;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    internal class EnumUpdater
    {
        private readonly Dictionary<string, List<string>> supportedEnums;

        public EnumUpdater(Dictionary<string, List<string>> supportedEnums)
        {
            this.supportedEnums = supportedEnums;
        }

        public void UpdateEnums(IValueRecord valueRecord)
        {
            if (valueRecord is Tea2PlusEnumRecord tea2PlusEnumRecord)
            {
                // With no entry, or an empty list, for the GlobalId the enum is left unchanged, so
                // an empty list means nothing is pruned rather than everything.
                if (!supportedEnums.ContainsKey(tea2PlusEnumRecord.GlobalId) ||
                    !supportedEnums[tea2PlusEnumRecord.GlobalId].Any())
                {
                    return;
                }
                // Unsupported values are gathered first and removed afterwards, so nothing is
                // removed while the record's values are being enumerated.
                var unSupportedEnumValues = new Dictionary<PrimitiveValue, Architecture.Entities.IdentifierAndCaption>();
                foreach (var enumIdentifierAndCaption in tea2PlusEnumRecord.EnumIdentifierAndCaptions)
                {
                    if (!supportedEnums[tea2PlusEnumRecord.GlobalId]
                        .Any(e => e.Equals(enumIdentifierAndCaption.Value.Identifier)))
                    {
                        unSupportedEnumValues.Add(enumIdentifierAndCaption.Key, enumIdentifierAndCaption.Value);
                    }
                }

                foreach (var unSupportedEnumValue in unSupportedEnumValues)
                {
                    ((ICollection<KeyValuePair<PrimitiveValue, Architecture.Entities.IdentifierAndCaption>>)tea2PlusEnumRecord.enumValueIdentifierAndCaptions).Remove(unSupportedEnumValue);
                    // Both the value-to-caption and the identifier-to-value lookups are pruned, so
                    // the two stay in step.
                    tea2PlusEnumRecord.enumIdentifierAndValue.Remove(unSupportedEnumValue.Value.Identifier);
                }
            }
            else if (valueRecord.IsStruct)
            {
                foreach(var structMemberRecord in (Tea2PlusStructRecord)valueRecord)
                {
                    UpdateEnums(structMemberRecord.ValueRecord);
                }
            }
            else if (valueRecord.IsArray)
            {
                // All array elements share one element type definition, so updating it covers
                // every element.
                UpdateEnums(((Tea2PlusArrayRecord)valueRecord).ElementType);
            }
        }
    }
}
