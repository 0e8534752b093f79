/*
 * Declares a vehicle: its nodes, the faults and parameters held at vehicle level, its mode, power
 * state, fault count and parameter context. Results come in through Fill and Load. Parameters can
 * also be added or removed directly, and GetChanges reports edited ones, as on INode.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// Public interface for vehicle.
  /// </summary>
  public interface IVehicle : IElement
  {
    String Name { get; set; }

    IList<INode> Nodes { get; }

    IList<IFault> Faults { get; }

    IList<IParameter> Parameters { get; }

    IVehicleMode VehicleMode { get; set; }

    IVehiclePowerState VehiclePowerState { get; set; }

    UInt32 FaultCount { get; set; }

    IParameterContext ParameterContext { get; set; }

    void Fill(IResults results);

    void Load(INodeResults nodeResults);

    void Add(IParameter parameter);

    void Remove(IParameter parameter);

    IList<IParameter> GetChanges();

    void CommitChanges();

    void Clear();
  }
}
