using System.Collections.Generic;
using System.Xml.Linq;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Imports and exports values, definitions and global objects of a value record as XML.
    /// </summary>
    internal interface IImportExportParameterValueRecord
    {
        /// <summary>
        /// Exports and imports a record's value as an XElement. ExportDefinitionItem exports the
        /// structure, and ExportGlobalObjectsFromRecord exports the shared objects the record
        /// refers to.
        /// </summary>
        XElement ExportValueItem();
        XElement ExportValueItem(bool useDefaultCaptions);
        void ImportValueItem(XElement item);
        XElement ExportDefinitionItem();
        IEnumerable<XElement> ExportGlobalObjectsFromRecord();
    }
}
