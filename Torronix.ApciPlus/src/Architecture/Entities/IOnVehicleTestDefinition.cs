using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Utilities;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// IOnVehicleTest interface.
  /// </summary>
  public interface IOnVehicleTestDefinition
  {
    /// <summary>
    /// Describes a test that can be run on the vehicle and the value records it takes and returns.
    /// </summary>
    IOnVehicleTestId Id { get; }

    ExecutionType ExecutionType { get; }

    /// <summary>
    /// Raw execution status bytes that count as valid for this test.
    /// </summary>
    byte[] ValidExecutionStatusList { get; }

    /// <summary>
    /// Gets the IVR for the input.
    /// </summary>    
    IValueRecord Input { get; }

    /// <summary>
    /// Gets the IVR for the output.
    /// </summary>
    IValueRecord Output { get; }

    /// <summary>
    /// Gets the IVR for the initial outputs given when an asynchronous Test Run is started.
    /// This output could e.g. be the fields UDS/IL and UDS/OL in the Information Result Record
    /// flanked by some other fields indicating status (maximum duration, instance identifier, OK/NOT OK).
    /// </summary>
    IValueRecord AsyncStartOutput { get; }

    /// <summary>
    /// The caption of this OnVehicleTest.
    /// </summary>
    string Caption { get; }

    /// <summary>
    /// Description of this OnVehicleTest.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// This member is never set by Apci, only by Gui.
    /// </summary>
    Dictionary<byte, string> EcuSpecificExecutionStatusCaption { get; }

    /// <summary>
    /// Indicates whether texts are translated or not
    /// </summary>
    bool AreTextsTranslated { get; }

    /// <summary>
    /// Fills in this definition with a test caption.
    /// </summary>
    /// <param name="caption"></param>
    void Fill(ITestCaption caption);

    /// <summary>
    /// Whether an asynchronous run stops by itself or must be stopped by the caller.
    /// </summary>
    bool IsAutomaticStop { get; }
  }
}
