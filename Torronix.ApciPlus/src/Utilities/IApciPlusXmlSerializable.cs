using System.Xml;

namespace Torronix.ApciPlus.Utilities
{
    /// <summary>
    /// Represents partial XML based replication of an ApciPlus class to a different tool.
    /// </summary>
    public interface IApciPlusXmlSerializable
    {
        /// <summary>
        /// Produces an object based on the provided XML.
        /// </summary>
        /// <param name="reader">The XML to read.</param>
        void ReadXml(XmlReader reader);
        
        /// <summary>
        /// Produces an XML representation of the current state.
        /// </summary>
        /// <param name="writer">The XML to set the representation in.</param>
        void WriteXml(XmlWriter writer);
    }
}
