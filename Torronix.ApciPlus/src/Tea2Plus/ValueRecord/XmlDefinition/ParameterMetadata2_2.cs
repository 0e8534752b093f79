/*
 * Names the elements and attributes of the parameter metadata 2.2 format. Element XNames are bound
 * to the 2.2 namespace, and attribute XNames are unqualified. String constants of the local names
 * are provided too: the element strings are public and the attribute strings private.
 * ParameterMetadataVersion builds its 2.2 version from this namespace.
 */
using System.Xml.Linq;


namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    /// <summary>
    /// The namespace for ParameterMetadata version 2_2.
    /// </summary>
    internal static class ParameterMetadata2_2
    {
        /// <summary>
        /// Element lookups with these names succeed only in documents that use this namespace. The
        /// 2.3 version in ParameterMetadataVersion carries a different namespace string, so these
        /// XNames do not match its elements.
        /// </summary>
        public static readonly XNamespace Namespace = "http://esw.torronix.com/parametermetadata/2_2";

        /// <summary>
        /// Names of Elements
        /// </summary>
        public static class Elem
        {
            public static readonly XName Presentation = Namespace + "Presentation";
            public static readonly XName Policy = Namespace + "Policy";
            public static readonly XName DataDefinition = Namespace + "DataDefinition";
            public static readonly XName DiagnosticObjectGroups = Namespace + "DiagnosticObjectGroups";
            public static readonly XName Metadata = Namespace + "Metadata";
            /// <summary>
            /// The plural names a container and the singular its repeated entries, as with
            /// Audiences and Audience. The same pairing holds below for allowed parameter types,
            /// policy flags, texts, presentation flags and diagnostic object groups.
            /// </summary>
            public static readonly XName Audiences = Namespace + "Audiences";
            public static readonly XName Audience = Namespace + "Audience";
            public static readonly XName AllowedParameterTypes = Namespace + "AllowedParameterTypes";
            public static readonly XName AllowedParameterType = Namespace + "AllowedParameterType";

            /// <summary>
            /// PolicyFlags is the container and PolicyFlag one entry in it, the element level at
            /// which the policy texts are found.
            /// </summary>
            public static readonly XName PolicyFlags = Namespace + "PolicyFlags";
            public static readonly XName PolicyFlag = Namespace + "PolicyFlag";
            public static readonly XName AccessMode = Namespace + "AccessMode";
            public static readonly XName Controllable = Namespace + "Controllable";
            public static readonly XName SupportsResetToDefault = Namespace + "SupportsResetToDefault";
            public static readonly XName Texts = Namespace + "Texts";
            public static readonly XName Text = Namespace + "Text";

            public static readonly XName PresentationFlags = Namespace + "PresentationFlags";
            public static readonly XName PresentationFlag = Namespace + "PresentationFlag";

            public static readonly XName TextData = Namespace + "TextData";
            public static readonly XName DiagnosticObjectGroup = Namespace + "DiagnosticObjectGroup";
            public static readonly XName Parameter = Namespace + "Parameter";


            /// <summary>
            /// Identifier, CaptionRef and Caption have the same local names as in GlbData1_3 but
            /// live in another namespace. Names from one format therefore never match elements of
            /// the other.
            /// </summary>
            public static readonly XName Identifier = Namespace + "Identifier";
            public static readonly XName CaptionRef = Namespace + "CaptionRef";
            public static readonly XName Caption = Namespace + "Caption";
        }

        /// <summary>
        /// Names of Attribute.
        /// </summary>
        public static class Attr
        {
            /// <summary>
            /// Unqualified, so they match attributes written without a prefix on elements of this
            /// namespace.
            /// </summary>
            public static readonly XName name = "name";
            public static readonly XName value = "value";
            public static readonly XName version = "version";
            public static readonly XName parameterCode = "parameterCode";
            public static readonly XName metadataVersion = "metadataVersion";
            public static readonly XName schemaVersion = "schemaVersion";
            public static readonly XName type = "type";
            public static readonly XName globalDataRef = "globalDataRef";
            public static readonly XName stage = "stage";
            public static readonly XName issue = "issue";
        }

        /// <summary>
        /// Attribute names as strings.
        /// </summary>
        private static class Attribute
        {
            /// <summary>
            /// This class is private, unlike Element below, so only code inside
            /// ParameterMetadata2_2 can use these constants.
            /// </summary>
            public const string name = "name";
            public const string value = "value";
            public const string version = "version";
            public const string parameterCode = "parameterCode";
            public const string metadataVersion = "metadataVersion";
            public const string schemaVersion = "schemaVersion";
            public const string type = "type";
            public const string globalDataRef = "globalDataRef";
            public const string stage = "stage";
            public const string issue = "issue";
        }

        /// <summary>
        /// Element names as strings.
        /// </summary>
        public static class Element
        {
            /// <summary>
            /// Local names without the namespace. A check against XName.LocalName with these
            /// strings ignores the namespace and would also match same-named elements from other
            /// formats.
            /// </summary>
            public const string Presentation = "Presentation";
            public const string Policy = "Policy";
            public const string DataDefinition = "DataDefinition";
            public const string DiagnosticObjectGroups = "DiagnosticObjectGroups";
            public const string Metadata = "Metadata";
            public const string Audiences = "Audiences";
            public const string Audience = "Audience";
            public const string AllowedParameterTypes = "AllowedParameterTypes";
            public const string AllowedParameterType = "AllowedParameterType";
            public const string PolicyFlags = "PolicyFlags";
            public const string PolicyFlag = "PolicyFlag";
            public const string AccessMode = "AccessMode";
            public const string Controllable = "Controllable";
            public const string SupportsResetToDefault = "SupportsResetToDefault";
            public const string Texts = "Texts";
            public const string Text = "Text";
            public const string PresentationFlags = "PresentationFlags";
            public const string PresentationFlag = "PresentationFlag";
            public const string TextData = "TextData";
            public const string DiagnosticObjectGroup = "DiagnosticObjectGroup";
            public const string Parameter = "Parameter";
            public const string Identifier = "Identifier";
            public const string CaptionRef = "CaptionRef";
            public const string Caption = "Caption";
        }
    }
}
