/*
 * Constants for J1939 messaging: receive filter directions and criteria, default priorities,
 * well-known addresses, parameter group numbers, transport protocol control bytes, a marker for
 * all nodes and the default block timeout.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    internal static class J1939Definitions
    {
        // Filtering direction constants
        public const byte FilterInclusive = 0;
        public const byte FilterExclusive = 1;

        // Filtering criteria constants
        public const byte FilterJ1939Pgn = 0b_0000_0001;
        /// <summary>
        /// Each criterion is a single bit, so criteria combine with bitwise OR. For example, PGN
        /// plus source gives 0b_0000_0101.
        /// </summary>
        public const byte FilterJ1939Priority = 0b_0000_0010;
        public const byte FilterJ1939Source = 0b_0000_0100;
        public const byte FilterJ1939Destination = 0b_0000_1000;

        // Common Message constants
        public const byte CmDefaultPrio = 7;

        // Diagnostic Message constants
        public const byte DmDefaultPrio = 6;

        // Other constants
        public const byte DaGlobalAddress = 0xFF; // Broadcast destination address
        public const byte SaDiagnosticTool1 = 0xF9; // Diagnostic client address
        public const byte SaDiagnosticTool2 = 0xFA; // 250
        /// <summary>
        /// The transport protocol PGNs for connection management and data transfer, which carry
        /// messages longer than one frame.
        /// </summary>
        public const int PgnTpcm = 60416;
        public const int PgnTpdt = 60160;
        public const int PgnDm1 = 65226;
        public const int PgnDm2 = 65227;
        public const int PgnDm3 = 65228;
        public const int PgnDm4 = 65229;
        public const int PgnDm5 = 65230;
        public const int PgnDm6 = 65231;    //might be
        public const int PgnDm11 = 65235;
        public const int PgnDm12 = 65236;
        public const int PgnDm13 = 57088;
        public const int PgnDm19 = 54016;
        public const int PgnDm21 = 49408;
        public const int PgnDm22 = 49920;
        public const int PgnDm23 = 64949;
        public const int PgnDm26 = 64952;   //might be
        public const int PgnDm27 = 64898;   //might be
        public const int PgnDm28 = 64896;
        public const int PgnDm29 = 40448;
        public const int PgnReq = 59904;
        public const int PgnAck = 59392;
        /// <summary>
        /// Node detection requests this PGN at the global address, and the source address of each
        /// reply without an error becomes a detected node.
        /// </summary>
        public const int PgnAddressClaimed = 60928;
        public const int PgnComponentId = 65259;
        public const int PgnSoftwareId = 65242;
        public const int PgnEcuId = 64965;
        public const int PgnVin = 65260;    //Vehicle Identification Number (VIN) message PGN 65260
        /// <summary>
        /// Control byte values of transport connection management messages: request to send, clear
        /// to send, end of message acknowledgment, connection abort and broadcast announce.
        /// </summary>
        public const byte ControlByteRts = 16;
        public const byte ControlByteCts = 17;
        public const byte ControlByteEndOfMsgAck = 19;
        public const byte ControlByteConnAbort = 255;
        public const byte ControlByteBam = 32;
        /// <summary>
        /// Negative, so it cannot collide with any real byte address from 0 to 255.
        /// </summary>
        public const int AllNodes = -1;
        /// <summary>
        /// Matches the value J1939RequestBase passes to SetBlockTimeout.
        /// </summary>
        public const int DefaultBlockTimeout = 100;

    }
}
