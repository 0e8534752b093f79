namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// The channel of a connection that data is sent on and received from, for instance an RP1210
    /// client or a DoIP socket.
    /// </summary>
    public interface ICarrier
    {
    }
}
