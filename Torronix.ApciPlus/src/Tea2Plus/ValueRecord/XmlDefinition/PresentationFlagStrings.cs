/*
 * Converts a single PresentationFlags value into the text used for it in the XML, and here every
 * text equals its member name. NoFlags becomes an empty string. Any other unlisted value throws
 * ArgumentOutOfRangeException, so only the listed members can be converted.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    /// <summary>
    /// Valid alternatives matching PresentationFlags.cs.
    /// </summary>
    public class PresentationFlagStrings
    {
        /// <summary>
        /// OtD Tool is allowed to edit. 
        /// </summary>
        public const string OtDToolEditable = "OtDToolEditable";

        /// <summary>
        /// DtR Tool is allowed to edit. 
        /// </summary>
        public const string DtRToolEditable = "DtRToolEditable";

        /// <summary>
        /// Plot/Diagram Tool is allowed to edit. 
        /// </summary>
        public const string PDToolEditable = "PDToolEditable";

        /// <summary>
        /// OtD Tool is allowed to display. 
        /// </summary>
        public const string OtDToolVisible = "OtDToolVisible";

        /// <summary>
        /// DtR Tool is allowed to display. 
        /// </summary>
        public const string DtRToolVisible = "DtRToolVisible";

        /// <summary>
        /// Plot/Diagram Tool is allowed to display. 
        /// </summary>
        public const string PDToolVisible = "PDToolVisible";

        /// <summary>
        /// Mapping from PresentationFlags to PresentationFlagStrings.
        /// </summary>
        public static string StringFromEnum(PresentationFlags flags)
        {
            // Each case compares the whole value. A value equal to none of the listed members
            // reaches default and throws, naming the flags parameter.
            switch (flags)
            {
                case PresentationFlags.NoFlags:
                    // Empty text for NoFlags, the same convention PolicyFlagStrings.StringFromEnum
                    // follows.
                    return "";
                case PresentationFlags.OtDToolEditable:
                    return PresentationFlagStrings.OtDToolEditable;
                case PresentationFlags.DtRToolEditable:
                    return PresentationFlagStrings.DtRToolEditable;
                case PresentationFlags.PDToolEditable:
                    return PresentationFlagStrings.PDToolEditable;
                case PresentationFlags.OtDToolVisible:
                    return PresentationFlagStrings.OtDToolVisible;
                case PresentationFlags.DtRToolVisible:
                    return PresentationFlagStrings.DtRToolVisible;
                case PresentationFlags.PDToolVisible:
                    return PresentationFlagStrings.PDToolVisible;
                default:
                    throw new ArgumentOutOfRangeException(nameof(flags));
            }
        }
    }
}
