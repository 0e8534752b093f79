/*
 * Declares control of the ISO 14229 sessions on one connection: entering and leaving a functional
 * session with a count and a broken flag, an extended-session pump with a settable period, a reset
 * of every node, and switching broadcast and DTC setting off and on.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Architecture.Sessions
{
    public interface ISessionCoordinator
    {
        ISessions NodeSessions { get; }        

       void     EnterFunctionally();
       bool     TryEnterFunctionally();        
       bool     LeaveFunctionally();
       
        uint     FunctionalSessionCount { get; }
        bool    IsFunctionalSessionBroken {get; }        

        void StartExtendedSessionPump();
        void StartExtendedSessionPump(int duration);
        void StopExtendedSessionPump(bool stopTesterPresent);
        void StopExtendedSessionPumpAsync(bool stopTesterPresent);
        /// <summary>
        /// Both stop methods return nothing, so this is the one member here that lets a caller wait
        /// for the pump, up to a timeout in milliseconds.
        /// </summary>
        bool WaitForPumpToEnd(int timeoutMs);
        uint SessionPumpPeriod { get; set; }
        
        void ResetAll(ECUResetSubfunction resetType, bool forceReset);

        void DisableBroadcast();
        void EnableBroadcast();
        void DisableDtcSetting();
        void EnableDtcSetting();

        bool IsExtendedSessionPumpActive { get; }

        void StopAllSessionHandlers();
    }
}
