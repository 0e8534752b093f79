/*
 * Command numbers the adapter ports send through RP1210_SendCommand and the answer codes they
 * compare its result with. Where a name is an RP1210 one the RP1210 number is used; the codes
 * that only the adapter's own driver returns lie above the RP1210 range, each with its own value.
 */
namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    internal static class RP1210AnswerValues
    {
        /// <summary>
        /// RP1210_Generic_Driver_Command: carries a driver command whose first byte names it
        /// (DRIVER_SET_KEYON, DRIVER_ENTER_LEAVE_EOL and the like).
        /// </summary>
        public const short CMD_IOCTL = 14;

        /// <summary>
        /// RP1210_Set_J1708_Baud: byte 0 is the change type, byte 1 the baud rate code.
        /// </summary>
        public const short CMD_SET_1708BAUD = 305;

        /// <summary>
        /// Result of a call that succeeded (RP1210 NO_ERRORS).
        /// </summary>
        public const short CMD_SUCCESS = 0;

        /// <summary>
        /// RP1210 ERR_INVALID_COMMAND: the command number or its data is not accepted.
        /// </summary>
        public const short ERR_INVALID_COMMAND = 144;

        /// <summary>
        /// The adapter does not answer the driver.
        /// </summary>
        public const short ERR_VAD_NO_RESPONSE = 1001;

        /// <summary>
        /// The adapter's system part does not answer the driver.
        /// </summary>
        public const short ERR_VAD_SYS_NO_RESPONSE = 1002;

        /// <summary>
        /// The adapter could not switch the key on.
        /// </summary>
        public const short ERR_VAD_KEY_ON_FAILED = 1003;

        /// <summary>
        /// The port to the adapter is busy; the connection is set up again.
        /// </summary>
        public const short ERR_PORTBUSY = 1004;

        /// <summary>
        /// A value in the command data is out of range.
        /// </summary>
        public const short ERR_ILLEGALVALUE = 1005;
    }
}
