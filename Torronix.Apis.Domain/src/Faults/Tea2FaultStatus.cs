/*
 * Holds a TEA2 fault's active and inactive flags. The constructor rejects both being true, and
 * both false reads as undefined, so exactly one of the three queries is true.
 */
using System;

namespace Torronix.Apis.Domain.Faults
{
    public class Tea2FaultStatus : IFaultStatus
    {
        public bool IsActive { get; }
        public bool IsInactive { get; }
        public bool IsUndefined => !IsActive && !IsInactive;

        public Tea2FaultStatus(bool isActive, bool isInactive)
        {
            if (isActive && isInactive)
            {
                throw new InvalidOperationException($"{nameof(isActive)} and {nameof(isInactive)} are both true at the same time");
            }

            IsActive = isActive;
            IsInactive = isInactive;
        }
    }
}
