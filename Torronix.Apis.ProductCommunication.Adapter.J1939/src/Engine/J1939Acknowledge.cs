/*
 * Acknowledge status of a J1939 message; NA is zero and so is the default value of the enum.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public enum J1939Acknowledge
    {
        NA = 0,
        ACK = 1,
        NACK = 2
    }
}
