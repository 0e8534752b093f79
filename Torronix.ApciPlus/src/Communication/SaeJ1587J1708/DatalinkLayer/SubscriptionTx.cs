/*
 * Declares a disposable J1708 link that sends bytes through RequestConfirm. Its Indication event
 * delivers each message's bytes with a uint timestamp.
 */
namespace Torronix.ApciPlus.Communication.SaeJ1587J1708.DatalinkLayer
{
    using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;

    internal static class USData
    {
        public delegate void IndicationDelegate(byte[] messageData, uint timeStamp);
    }

    internal interface ISaeJ1708 : System.IDisposable
    {
        RequestResult RequestConfirm(byte[] messageData);
        event USData.IndicationDelegate Indication;
    }
}
