/*
 * Entry point for obtaining a communication interface adapter. Its documentation lists three
 * distinct failures: invalid request data, failed authentication through the gateway, and a device
 * that could not be opened.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    public interface IAdapterFactory
    {
        /// <summary>
        /// Creates communication interface adapter.
        /// </summary>
        /// <returns> Communication interface carrier. </returns>
        /// <exception cref="System.IO.InvalidDataException">
        /// Not valid <see cref="ProductCommunication.Infrastructure.Messages.Request.Request"/> object.
        /// </exception>
        /// <exception cref="ServicesGateway.Exceptions.HttpGatewayException">
        /// Authentication have failed.
        /// </exception>
        /// <exception cref="ProductCommunication.Adapter.Common.Unlock.DeviceException">
        /// Device opening have failed.
        /// </exception>
        ICommunicationInterfaceAdapter CreateCommunicationInterfaceAdapter();
    }
}
