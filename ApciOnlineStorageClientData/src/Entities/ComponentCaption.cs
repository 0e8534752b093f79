/*
 * Holds a component's caption, part number and module type as an IComponentCaption. Json.NET
 * rebuilds it through the marked constructor, which takes the concrete TextPropertyValue while the
 * property exposes only the interface.
 */
using Newtonsoft.Json;

using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace ApciOnlineStorageClientData.Entities
{
    internal class ComponentCaption : IComponentCaption
    {
        [JsonConstructor]
        public ComponentCaption( TextPropertyValue Caption, string PartNumber, ModuleType ModuleType )
        {
            this.Caption = Caption;
            this.PartNumber = PartNumber;
            this.ModuleType = ModuleType;
        }

        public ITextPropertyValue Caption { get; internal set; }

        public string PartNumber { get; internal set; }

        public ModuleType ModuleType { get; internal set; }
    }
}
