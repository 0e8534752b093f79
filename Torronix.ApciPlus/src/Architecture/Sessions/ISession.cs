/*
 * Declares a disposable session on one node that is entered and left either openly or under a
 * reserver object. It also offers ECU reset and switches broadcast and DTC setting on and off. The
 * Try forms and LeaveReserved report success as a bool.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus;

namespace Torronix.ApciPlus.Architecture.Sessions
{
  public interface ISession : IDisposable
  {
    void Enter();
    bool TryEnter();

    void EnterReserved(object reserver);
    bool TryEnterReserved(object reserver);
    bool LeaveReserved(object reserver);

    void Leave();

    //Switch logins
    UInt32 Counter { get; }

    //Only enter with the proper reserver key
    Boolean IsReserved { get; }

    INodeId NodeId { get; }

    //Ecu Specific Access

    void Reset(ECUResetSubfunction resetType, Boolean forceReset, Torronix.ApciPlus.Tea2Plus.MaximumResetTimes maximumResetTimes);
    /// <summary>
    /// This Reset overload takes the reserver object, for use while the session is reserved.
    /// </summary>
    void Reset(Object reserver, ECUResetSubfunction resetType, Boolean forceReset, Torronix.ApciPlus.Tea2Plus.MaximumResetTimes maximumResetTimes);

    void DisableBroadcast();
    void EnableBroadcast();

    void DisableDtcSetting();
    void EnableDtcSetting();
  }
}
