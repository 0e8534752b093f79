namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    /// <summary>
    ///     Class that connects an apciPlus adapter to a symbol/adapterSettings
    /// </summary>
    public sealed class CommunicationInterfaceCarrier
    {
        /// <summary>
        ///     ApciPlus adapter
        /// </summary>
        public object CommunicationInterface { get; set; }

        /// <summary>
        ///     ApciPlus adapter settings
        /// </summary>
        public object CommunicationInterfaceSettings { get; set; }
    }
}
