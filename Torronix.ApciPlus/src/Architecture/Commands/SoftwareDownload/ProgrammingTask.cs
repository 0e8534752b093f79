namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
  /// <summary>
  /// Steps of a reprogramming run; Undefined is the default value, so a task that was never set
  /// reads as Undefined.
  /// </summary>
  public enum ProgrammingTask
  {
    Undefined,
    Authentication,
    SecondaryBootloaderDownload,
    MemoryErase,
    SoftwareDownload,
    SoftwareValidation,
    DependencyCheck,
    PblApproval,

    /// <summary>
    /// Other names of the steps above, in the same order.
    /// </summary>
    Authorization = Authentication,
    SecondaryBootLoaderTransfer = SecondaryBootloaderDownload,
    SoftwareTransfer = SoftwareDownload,
    MemoryBlockValidation = SoftwareValidation,
    CheckProgrammingDependencies = DependencyCheck,
    PblAutenticationStep = PblApproval,
  }
}
