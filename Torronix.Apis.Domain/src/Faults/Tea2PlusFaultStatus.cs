/*
 * Classifies a Tea2Plus fault from its status byte. Each flag property tests one bit. The five
 * classification properties combine TestFailed, ConfirmedDtc, TestFailedSinceLastClear and
 * TestNotCompletedSinceLastClear so that exactly one of them is true for any byte.
 */
using System;

namespace Torronix.Apis.Domain.Faults
{
    /// <summary>
    /// Flags lets a raw status value combine bits; 0x09 is TestFailed | ConfirmedDtc.
    /// </summary>
    [Flags]
    public enum Tea2PlusStatusByte
    {
        TestFailed = 0x1,
        TestFailedThisOperationCycle = 0x2,
        PendingDtc = 0x4,
        ConfirmedDtc = 0x8,
        TestNotCompletedSinceLastClear = 0x10,
        TestFailedSinceLastClear = 0x20,
        TestNotCompletedThisOperationCycle = 0x40,
        WarningIndicatorRequested = 0x80,
    }

    public class Tea2PlusFaultStatus : IFaultStatus
    {
        public Tea2PlusStatusByte StatusByte { get; }

        /// <summary>
        /// TestFailed alone decides active, so 0x01 and 0x09 are both active; every other
        /// classification requires that bit clear.
        /// </summary>
        public bool IsActive => IsTestFailed;
        public bool IsInactive => !IsTestFailed && IsConfirmedDtc;
        /// <summary>
        /// Healed means failed since the last clear but neither failing now nor confirmed, for
        /// example 0x20.
        /// </summary>
        public bool IsInactiveHealed => !IsTestFailed && !IsConfirmedDtc && IsTestFailedSinceLastClear;
        public bool IsVerifiedOk => !IsTestFailed && !IsConfirmedDtc && !IsTestNotCompletedSinceLastClear && !IsTestFailedSinceLastClear;
        /// <summary>
        /// Catches the remaining case, where TestFailed, ConfirmedDtc and TestFailedSinceLastClear
        /// are clear and TestNotCompletedSinceLastClear is set, for example 0x10 or 0x50.
        /// </summary>
        public bool IsUndefined => !IsActive && !IsInactive && !IsInactiveHealed && !IsVerifiedOk;

        public bool IsTestFailed => (StatusByte & Tea2PlusStatusByte.TestFailed) == Tea2PlusStatusByte.TestFailed;
        public bool IsTestFailedThisOperationCycle => (StatusByte & Tea2PlusStatusByte.TestFailedThisOperationCycle) == Tea2PlusStatusByte.TestFailedThisOperationCycle;
        public bool IsPendingDtc => (StatusByte & Tea2PlusStatusByte.PendingDtc) == Tea2PlusStatusByte.PendingDtc;
        public bool IsConfirmedDtc => (StatusByte & Tea2PlusStatusByte.ConfirmedDtc) == Tea2PlusStatusByte.ConfirmedDtc;
        public bool IsTestNotCompletedSinceLastClear => (StatusByte & Tea2PlusStatusByte.TestNotCompletedSinceLastClear) == Tea2PlusStatusByte.TestNotCompletedSinceLastClear;
        public bool IsTestFailedSinceLastClear => (StatusByte & Tea2PlusStatusByte.TestFailedSinceLastClear) == Tea2PlusStatusByte.TestFailedSinceLastClear;
        public bool IsTestNotCompletedThisOperationCycle => (StatusByte & Tea2PlusStatusByte.TestNotCompletedThisOperationCycle) == Tea2PlusStatusByte.TestNotCompletedThisOperationCycle;
        public bool IsWarningIndicatorRequested => (StatusByte & Tea2PlusStatusByte.WarningIndicatorRequested) == Tea2PlusStatusByte.WarningIndicatorRequested;

        public Tea2PlusFaultStatus(Tea2PlusStatusByte statusByte)
        {
            StatusByte = statusByte;
        }
    }
}
