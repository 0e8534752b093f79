using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  ///  This type will be moved in to the assembly ApciPlus.Architecture.
  ///  It's made public in this assembly at the moment so that the version command GUI definition won't get access
  /// violations
  /// </summary>
  public interface INode : IElement
  {
    /// <summary>
    /// Node entity; each Fill overload copies one kind of command result into this node.
    /// </summary>
    INodeId Id { get; }

    IList<IParameter> Parameters { get; }

    IList<IFingerprints> Fingerprints { get; }

    IList<IFault> Faults { get; }

    /// <summary>
    /// Separate from Faults, so it can hold a count read without fetching the faults themselves.
    /// </summary>
    UInt16 FaultCount { get; set; }

    IList<IOnVehicleTest> Tests { get; }

    string MswPartnumber { get; }

    void Fill(IParameterResults results);

    void Fill(IFaultResults result);

    void Fill(IFaultCountResults results);

    void Fill(IOnVehicleTestRequestResults results);

    void Fill(IOnVehicleTestRunResults results);

    void Fill(IParameterControlResults results);

    /// <summary>
    /// Returns the parameters flagged as changed; CommitChanges then accepts them, so call it only
    /// after the write succeeds.
    /// </summary>
    IList<IParameter> GetChanges();

    void CommitChanges();

    /// <summary>
    /// Context used to validate parameter values and apply display conditions for this node.
    /// </summary>
    IParameterContext ParameterContext { set; get; }

    void Fill(IFingerprintResults results);
  }
}
