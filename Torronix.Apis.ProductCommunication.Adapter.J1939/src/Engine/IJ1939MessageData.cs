/*
 * Payload bytes of a J1939 message, together with the PGN that was requested.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public interface IJ1939MessageData
    {
        byte[] Data { get; }
        int RequestedPgn { get; set; }
    }
}
