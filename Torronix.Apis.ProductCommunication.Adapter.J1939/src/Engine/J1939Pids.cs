namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    /// <summary>
    /// PGNs the engine sends and listens for itself.
    /// </summary>
    public enum J1939Pids
    {
        ACK = J1939Definitions.PgnAck,
        PGNRequest = J1939Definitions.PgnReq
    }
}
