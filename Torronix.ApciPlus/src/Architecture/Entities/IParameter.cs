using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// A readable and/or writable value on a node or the vehicle; AccessMode says which.
  /// </summary>
  public interface IParameter
  {
    IParameterId Id { get; }

    IValueRecord Value { get; }

    AccessModeType AccessMode { get; }

    /// <summary>
    /// Setting this is expected to flag the parameter as changed so that GetChanges picks it up.
    /// </summary>
    PrimitiveValue PrimitiveValue { get; set; }
    
    /// <summary>
    /// Gets a value indicating whether this <see cref="IParameter"/> has a definition fill from NSD.
    /// </summary>
    bool HasDefinition { get; }

    /// <summary>
    /// Gets a value indicating whether [changed].
    /// </summary>
    bool Changed { get; }

    /// <summary>
    /// Clears the changed flag; SetChanged marks it again without changing the value.
    /// </summary>
    void ResetChanged();

    void SetChanged();

    string Caption { get; }

    string Description { get; }

    /// <summary>
    /// Indicates whether texts is translated or not.
    /// </summary>
    bool AreTextsTranslated { get; }

    /// <summary>
    /// Settable by the GUI, separately from any display condition the context applies.
    /// </summary>
    bool GUIVisible { get; set; }

    string DisplayCondition { get; }

    string ExportGlobalObjectsToXml();
    string ExportDefinitionToXml();
    string ExportValueToXml();
    string ExportValueToXml(bool useDefaultCaptions);    
    /// <summary>
    /// Reads back a value in the same form ExportValueToXml writes.
    /// </summary>
    void ImportValueFromXml(string parameterValue);

    /// <summary>
    /// Nodes the value came from; a vehicle-level parameter can have more than one.
    /// </summary>
    IIndexable<INodeId> SourceNodes { get; }
  }
}
