/*
 * Licence check of the ported driver. An application opens communication with a password, and the
 * licence that password stands for decides which driver functions it may use: each ENABLE_* flag
 * tells whether one function is granted, and the two level checks tell whether parameters of an
 * access level may be read or written. No licence password is known to this library, so
 * SetPassword refuses every password, no flag is ever granted and every guarded function answers
 * with its refusal code.
 */
namespace Torronix.ApciPlus.ApciWrapper
{
    internal static class Authorization
    {
        internal static bool ENABLE_APCI_CODE_OFF_VEHICLE_TEST { get; }
        internal static bool ENABLE_APCI_CODE_WABCO { get; }
        internal static bool ENABLE_CHECK_BLOCK { get; }
        internal static bool ENABLE_CHECK_WRITE_BLOCK_PROGRESS_EX { get; }
        internal static bool ENABLE_CLEAR_FAULT_CODES { get; }
        internal static bool ENABLE_CLEAR_SINGLE_EXTENDED_FAULT_CODE { get; }
        internal static bool ENABLE_CLEAR_SINGLE_FAULT_CODE { get; }
        internal static bool ENABLE_CLOSE_COMMUNICATION { get; }
        internal static bool ENABLE_DISABLE_BROADCAST { get; }
        internal static bool ENABLE_ENABLE_BROADCAST { get; }
        internal static bool ENABLE_ENTER_EOL_MODE { get; }
        internal static bool ENABLE_GET_COMMUNICATION_STATUS { get; }
        internal static bool ENABLE_GET_FIRST_MID { get; }
        internal static bool ENABLE_GET_NEXT_MID { get; }
        internal static bool ENABLE_GET_SINGLE_MID { get; }
        internal static bool ENABLE_GET_WRITE_BLOCK_FAILUREINFO { get; }
        internal static bool ENABLE_GET_WRITE_BLOCK_STATISTICS { get; }
        internal static bool ENABLE_LEAVE_EOL_MODE { get; }
        internal static bool ENABLE_MONITORING { get; }
        internal static bool ENABLE_OPEN_COMMUNICATION { get; }
        internal static bool ENABLE_PARAMETER_CACHE { get; }
        internal static bool ENABLE_PATCH_PARAMETERS { get; }
        internal static bool ENABLE_READ_FIRST_EXTENDED_FAULTCODE { get; }
        internal static bool ENABLE_READ_FIRST_FAULT_CODE { get; }
        internal static bool ENABLE_READ_NEXT_EXTENDED_FAULT_CODE { get; }
        internal static bool ENABLE_READ_NEXT_FAULT_CODE { get; }
        internal static bool ENABLE_READ_NUMERIC_PARAMETER { get; }
        internal static bool ENABLE_READ_NUMERIC_PID { get; }
        internal static bool ENABLE_READ_NUMERIC_PPID { get; }
        internal static bool ENABLE_READ_STRING_PARAMETER { get; }
        internal static bool ENABLE_READ_STRING_PID { get; }
        internal static bool ENABLE_READ_STRING_PPID { get; }
        internal static bool ENABLE_READ_SUB_ASSEMBLY_PART_NUMBER { get; }
        internal static bool ENABLE_RESET_ALL_CODES { get; }
        internal static bool ENABLE_SET_MODE_FOR_CODE { get; }
        internal static bool ENABLE_SOFT_RESET { get; }
        internal static bool ENABLE_TEST_CONTROL_OUTPUT { get; }
        internal static bool ENABLE_TEST_EXECUTE_TEST { get; }
        internal static bool ENABLE_TEST_GET_STATUS_INPUT { get; }
        internal static bool ENABLE_TEST_GET_TEST_RESULT { get; }
        internal static bool ENABLE_WRITE_BLOCK_EX { get; }
        internal static bool ENABLE_WRITE_NUMERIC_PARAMETER { get; }
        internal static bool ENABLE_WRITE_STRING_PARAMETER { get; }
        internal static bool SET_ECU_IN_NORMAL_MODE { get; }

        /// <summary>
        /// Whether parameters of access level level (1 to 7) may be read; no level is granted.
        /// </summary>
        internal static bool ENABLE_READ_PARAMETER(byte level)
        {
            return false;
        }

        /// <summary>
        /// Whether parameters of access level level (1 to 7) may be written; no level is granted.
        /// </summary>
        internal static bool ENABLE_WRITE_PARAMETER(byte level)
        {
            return false;
        }

        /// <summary>
        /// Checks the licence password given when communication is opened, whether or not a port
        /// is open already. No password is valid, so the answer is always ErrorLicense and the
        /// flags above stay off.
        /// </summary>
        internal static ApciDef.ReturnCode SetPassword(uint[] password, bool portAlreadyOpen)
        {
            return ApciDef.ReturnCode.ErrorLicense;
        }
    }
}
