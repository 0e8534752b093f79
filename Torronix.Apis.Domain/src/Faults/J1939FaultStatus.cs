/*
 * Adapts one J1939FaultState to IFaultStatus; each query compares against a single state, so
 * Pending or an out-of-range value answers false to all three.
 */
namespace Torronix.Apis.Domain.Faults
{
    public class J1939FaultStatus : IFaultStatus
    {
        private readonly J1939FaultState state;

        public J1939FaultStatus(J1939FaultState state)
        {
            this.state = state;
        }

        public bool IsActive => state == J1939FaultState.Active;
        public bool IsInactive => state == J1939FaultState.Inactive;
        public bool IsUndefined => state == J1939FaultState.Undefined;
    }
}
