/*
 * Converts a single PolicyFlags value into the text that names it in the XML, and exposes each
 * text as a constant so code can compare or write it directly. NoFlags becomes an empty string.
 * Any value without a case throws ArgumentOutOfRangeException.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    /// <summary>
    /// Valid alternatives matching PolicyFlags.cs.
    /// </summary>
    public class PolicyFlagStrings
    {
        public const string ReportUpdates = "ReportUpdates";

        public const string ReportValue = "ReportValue";

        /// <summary>
        /// The text ends in "Ecu", not "ECU" as in the constant and enum member names, so exact
        /// string comparisons must use this constant.
        /// </summary>
        public const string TransferAtReplaceECU = "TransferAtReplaceEcu";

        /// <summary>
        /// The stored text is "HasPostProcessingRule", which differs from the member name, so the
        /// enum's ToString cannot stand in for this mapping.
        /// </summary>
        public const string PostProcessingRuleFlag = "HasPostProcessingRule";

        public const string SumAllOccurrences = "SumAllOccurrences";

        public const string NotChecked = "NotChecked";

        public const string NotIncludedInDownloadable = "NotIncludedInDownloadable";

        public const string Configurable = "Configurable";

        public const string PersistValue = "PersistValue";

        public const string ValueAvailableImmediately = "ValueAvailableImmediately";

        public const string ElementwiseAssignmentAllowed = "ElementwiseAssignmentAllowed";

        public const string RemoteUpdateAllowedAnytime = "RemoteUpdateAllowedAnytime";

        /// <summary>
        /// Mapping from PolicyFlags to PolicyFlagStrings.
        /// </summary>
        public static string StringFromEnum(PolicyFlags flags)
        {
            // A case matches only an exact member value. Anything else, such as a combination of
            // members or an arbitrary cast integer, reaches default.
            switch (flags)
            {
                case PolicyFlags.NoFlags:
                    // The empty string marks that no flag is set; it is not a name that could be
                    // written as a flag.
                    return "";
                case PolicyFlags.ReportUpdates:
                    return PolicyFlagStrings.ReportUpdates;
                case PolicyFlags.ReportValue:
                    return PolicyFlagStrings.ReportValue;
                case PolicyFlags.TransferAtReplaceECU:
                    return PolicyFlagStrings.TransferAtReplaceECU;

                case PolicyFlags.PostProcessingRuleFlag:
                    return PolicyFlagStrings.PostProcessingRuleFlag;

                case PolicyFlags.SumAllOccurrences:
                    return PolicyFlagStrings.SumAllOccurrences;

                case PolicyFlags.NotChecked:
                    return PolicyFlagStrings.NotChecked;

                case PolicyFlags.NotIncludedInDownloadable:
                    return PolicyFlagStrings.NotIncludedInDownloadable;

                case PolicyFlags.Configurable:
                    return PolicyFlagStrings.Configurable;

                case PolicyFlags.PersistValue:
                    return PolicyFlagStrings.PersistValue;

                case PolicyFlags.ValueAvailableImmediately:
                    return PolicyFlagStrings.ValueAvailableImmediately;

                case PolicyFlags.ElementwiseAssignmentAllowed:
                    return PolicyFlagStrings.ElementwiseAssignmentAllowed;

                case PolicyFlags.RemoteUpdateAllowedAnytime:
                    return PolicyFlagStrings.RemoteUpdateAllowedAnytime;

                default:
                    throw new ArgumentOutOfRangeException(nameof(flags));
            }
        }
    }
}
