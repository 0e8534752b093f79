namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    /// <summary>
    /// Defines the CAN bus used for ECU communication
    /// </summary>
    internal enum CanId
    {
        /// <summary>
        /// Default CAN bus. Covers the majority of the ECUs
        /// </summary>
        InternalBus = 0x1F_400000,

        /// <summary>
        /// Alternative CAN bus. Typically used only for specific ECUs or functions
        /// </summary>
        ExternalBus = 0x18_DA0000
    }
}
