/*
 * Lists internal method identifiers, each with an explicit integer value, rising through the list
 * but skipping many numbers. DebuggerBrowsable Never is applied to every member. C# accepts
 * duplicate enum values without complaint, so a member added without an explicit value takes the
 * previous value plus one and can collide silently: inserted right after SourceNodesAndBindings
 * (20) it would become 21, the same value as IValueRecordStorageOffset_RecordOffset. Several names
 * pair a Get with a CheckFor member for the same protocol family.
 */
using System.Diagnostics;

namespace Torronix.ApciPlus.Tools
{
    internal enum MethodAuthorization
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetRawData = 4,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        SetRawData = 6,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetParameterBinding = 8,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetRawDataLayout = 13,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        SendAsMid172 = 17,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        SourceNodesAndBindings = 20,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IValueRecordStorageOffset_RecordOffset = 21,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetIso157652 = 24,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CheckForIso14229 = 26,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        FaultClearingDetails = 27,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CheckForIso157652 = 30,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetIso14229 = 33,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IValueRecordSizeFromLayout = 37,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetIso15031 = 43,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CheckForIso15031 = 46,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetIsoCan = 54,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetIsoCanChild = 57,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CheckForIsoCanChild = 64,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CheckForIsoCan = 69,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        SetHashLookup = 73,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AcceptPrvDatabasesWithoutLicense = 77,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        EraseMemoryOnly = 84,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        SetResetTimes = 90,
        /// <summary>
        /// Directly follows SetResetTimes at 90, so there is no gap left here for an implicitly
        /// numbered insert.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GetRawWriteData = 91
    }
}
