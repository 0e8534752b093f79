using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.Rp1210
{
    /// <summary>
    /// Values are RP1210 command numbers sent to the adapter, so each must keep its exact number.
    /// </summary>
    public enum Command
    {
        /// <summary>
        /// This command is used to start async device I/O.
        /// It must be issued before attempting ReadMessage or SendMessage functions.
        /// </summary>
        SetMessageReceive = 18,

        /// <summary>
        /// The J1708 DataLink layer can operate in 
        /// "Raw" or "Converted" mode as specified by the PairedDeviceID parameter. 
        /// There are several differences between the two modes, 
        /// but the most notable difference is that Raw includes all messages 
        /// on the J1708 bus, and Converted filters out any fragmented messages 
        /// and has a default mode of not forwarding Fixed Priority messages automatically.
        /// <para>
        /// Note: It has been determined that to get a specific message you need issue command
        /// 5 and 7 for 1708 (5=PGN, 7=PID) and issue 3 to allow the other messages through.
        /// </para>
        /// </summary>
        SetJ1708Mode = 15,

        /// <summary>
        /// This command is used to change the baud rate of the J1708 hardware, and it is
        /// supported by the Vector Multi-RP hardware.
        /// </summary>
        SetJ1708Baud = 305,

        /// <summary>
        /// The J1939 and ISO 15765 baud commands are 37 and 38, while SetJ1708Baud is 305, not
        /// sequential.
        /// </summary>
        SetJ1939Baud = 37,

        SetIso15765Baud = 38,

        /// <summary>
        /// Reads the current speed of the connected protocol.
        /// </summary>
        GetProtocolConnectionSpeed = 45,

        /// <summary>
        /// This command is used to enable or disable the transmitted messages being echoed to the Receive
        /// thread. If this command is not supported a call can return 
        /// ERR_COMMAND_NOT_SUPPORTED or ERR_NOT_AVAILABLE can be returned.
        /// </summary>
        /// <remarks>This is a vendor specified command</remarks>
        EchoTransmittedMessages = 16,

        /// <summary>
        /// The filter commands differ per protocol: 7 for J1708, 9 for ISO 15765, 5 for CAN.
        /// </summary>
        SetMessageFilteringForJ1708 = 7,

        SetMessageFilteringForIso15765 = 9,

        SetMessageFilteringForCan = 5,

        /// <summary>
        /// Discard-all and pass-all are separate commands, 17 and 3.
        /// </summary>
        SetAllFilterStatesToDiscard = 17,

        SetAllFilterStatesToPass = 3,

        /// <summary>
        /// This command requires that the affected client be in a NonBlocking state, if not it can 
        /// return ERR_COMMAND_REQUIRES_ASYNC_MODE.
        /// Should not be used in this application.
        /// </summary>
        GenericDriverCommand = 14,

        /// <summary>
        /// Set and clear of ISO 15765 flow control are paired as 34 and 35.
        /// </summary>
        SetIso15765FlowControl = 34,

        ClearIso15765FlowControl = 35,

        /// <summary>
        /// Sets how long a blocking call waits before returning.
        /// </summary>
        SetBlockingTimeout = 215,

        /// <summary>
        /// Returns a DTMF encoded bitfield representing the state of the Vocom2Rp1210 wireless feature.
        /// </summary>
        GetWirelessState = 48
    }    
    
}
