namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    /// <summary>
    /// Kind of message the engine sends; the value is the priority it is sent with.
    /// </summary>
    public enum J1939MessageType
    {
        /// <summary>
        /// A PGN request, sent with the default priority of diagnostic messages.
        /// </summary>
        Query = J1939Definitions.DmDefaultPrio
    }
}
