/*
 * Holds a frame's payload bytes and, for ACK frames, the PGN they acknowledge.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public class J1939MessageData : IJ1939MessageData
    {
        public J1939MessageData(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
        public int RequestedPgn { get; set; }
    }
}
