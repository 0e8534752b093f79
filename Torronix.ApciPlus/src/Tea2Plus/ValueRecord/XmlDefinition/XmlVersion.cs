/*
 * A version of one of the XML formats together with the namespace its elements use. Two versions
 * are equal when both the version text and the namespace are.
 */
using System.Xml.Linq;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    internal sealed class XmlVersion
    {
        public XmlVersion(string version, string xmlNamespace)
        {
            Version = version;
            Namespace = xmlNamespace;
        }

        public string Version { get; }

        public XNamespace Namespace { get; }

        public override bool Equals(object obj)
        {
            var other = obj as XmlVersion;
            return other != null && Version == other.Version && Namespace == other.Namespace;
        }

        public override int GetHashCode()
        {
            return Version.GetHashCode() ^ Namespace.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Version, Namespace);
        }
    }

    /// <summary>
    /// The known versions of the data definition format: 1.2 belongs to parameter metadata 2.2 and
    /// 1.3 to parameter metadata 2.3.
    /// </summary>
    internal static class DataDefinitionVersion
    {
        public static XmlVersion V12 { get { return new XmlVersion("1.2", DataDef1_2.Namespace.NamespaceName); } }

        public static XmlVersion V13 { get { return new XmlVersion("1.3", "http://esw.torronix.com/datadefinition/1_3"); } }
    }

    /// <summary>
    /// Builds element names in one namespace, so that one piece of code can write the elements of
    /// several format versions.
    /// </summary>
    internal sealed class NamespaceAppender
    {
        private readonly XNamespace xmlNamespace;

        public NamespaceAppender(XNamespace xmlNamespace)
        {
            this.xmlNamespace = xmlNamespace;
        }

        public XName Get(string localName)
        {
            return xmlNamespace + localName;
        }
    }
}
