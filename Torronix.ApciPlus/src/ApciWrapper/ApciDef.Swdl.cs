namespace Torronix.ApciPlus.ApciWrapper
{
    public static partial class ApciDef
    {
        /// <summary>
        /// Codes of the software download exchanges with a J1587 unit (PID 254 messages between
        /// the tool, MID 172, and the unit).
        /// </summary>
        public static class Swdl
        {
            /// <summary>
            /// Byte 4 of a message: what the message is. AID_OK (with a status byte) and AID_NAK
            /// are the acknowledgement and refusal that the unit's other proprietary exchanges use
            /// as well.
            /// </summary>
            public enum AID : byte
            {
                /// <summary>
                /// The unit acknowledges or refuses with a status byte after it.
                /// </summary>
                AID_OK = 0x09,

                /// <summary>
                /// The unit accepted the data or request.
                /// </summary>
                AID_DATA = 0x0B,

                /// <summary>
                /// The tool reports the download complete, with the low and high address limits.
                /// </summary>
                AID_DWNLD_RDY = 0x0C,

                /// <summary>
                /// The tool asks for the password stored at an area's password address.
                /// </summary>
                AID_REQAREAPW = 0x0D,

                /// <summary>
                /// The unit answers AID_REQAREAPW with the password high and low bytes.
                /// </summary>
                AID_AREAPW = 0x0E,

                /// <summary>
                /// The unit could not handle the message; the tool sends it again.
                /// </summary>
                AID_NAK = 0xE2
            }

            /// <summary>
            /// What the tool asks of the unit: REQAREAACCESS is the login type for writing an
            /// EEPROM area (the EEPROM read/write login); the erase requests are sent in byte 4.
            /// </summary>
            public enum Request_Type : byte
            {
                REQAREAACCESS = 0x03,
                REQ_ERASE = 0x10,
                REQ_SYNC_ERASE = 0x11
            }
        }
    }
}
