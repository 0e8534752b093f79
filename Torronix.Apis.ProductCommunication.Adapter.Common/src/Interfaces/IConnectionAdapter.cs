/*
 * Exposes the carrier holding the APCI connection and a way to close the connection beneath it.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    public interface IConnectionAdapter
    {
        IConnectionCarrier GetConnectionCarrier();

        /// <summary>
        /// Closes connection to low laying communication interface
        /// </summary>
        void CloseConnection();
    }
}
