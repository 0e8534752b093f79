namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    /// <summary>
    /// Control byte of an acknowledgement message: positive or negative.
    /// </summary>
    public enum J1939Response : byte
    {
        ACK = 0,
        NACK = 1
    }
}
