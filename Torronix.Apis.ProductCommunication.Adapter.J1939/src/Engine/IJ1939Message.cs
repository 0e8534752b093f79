/*
 * One received J1939 message: its timestamp, source address, PGN, error flag, acknowledge status
 * and payload.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public interface IJ1939Message
    {
        int TimeStamp { get; }
        byte SourceAddress { get; }
        int Pgn { get; }
        /// <summary>
        /// Node detection drops every message that has this flag set.
        /// </summary>
        bool Error { get; }
        J1939Acknowledge AcknowledgeStatus { get; }
        IJ1939MessageData Response { get; }
    }
}
