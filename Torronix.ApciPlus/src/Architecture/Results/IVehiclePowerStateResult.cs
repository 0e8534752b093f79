using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  // Though the responding node id is not part of this result, it is worth mentioning
  // here like this. In contact with authors and documents it's realized that a full
  // functionality of modified power state with part power state would require that
  // the EcuReset command is given a responding node as parameter and this function
  // sets it. The node is in fact decided and send from the lower layers, but not
  // when the communication goes through a Rp1210 compliant type - then a node
  // is needed to perform EcuReset after e.g. a reprogisl. As a temporary fix this
  // function is given the additional ability to set the responding node form this result.
  // the problem it addresses is that the logic otherwise needs to be moved in to the
  // ApciClient, which is not architecturally supported.
  public interface IVehiclePowerStateResult
  {
    /// <summary>
    /// Check Error first; the power state may not be valid when it is set.
    /// </summary>
    bool ReadyToCommunicate { get; }

    IVehiclePowerState PowerState { get; }

    /// <summary>
    /// Exceptions otherwise not come through
    /// </summary>
    Exception Error { get; }

    /// <summary>
    /// Node chosen to answer later requests, such as an ECU reset, when the lower layer does not
    /// choose one.
    /// </summary>
    INodeId RespondingNode { get; }

    void Fill(IVehicle vehicle);
  }
}
