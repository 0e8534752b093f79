/*
 * Turns an existing communication interface adapter into a connection adapter, which then supplies
 * the connection carrier and closing; a device that fails to open is documented as
 * DeviceException.
 */
using Torronix.Apis.Logging;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    internal interface ICommunicationInterfaceFactory
    {
        /// <summary>
        /// Factory that uses a <see cref="ICommunicationInterfaceAdapter"/> to create a <see cref="IConnectionAdapter"/>
        /// </summary>
        /// <param name="communicationInterfaceAdapter"></param>
        /// <param name="log"></param>
        /// <returns>Connected instance of Vocom</returns>
        /// <exception cref="ProductCommunication.Adapter.Common.Unlock.DeviceException">
        /// Device opening have failed.
        /// </exception>
        IConnectionAdapter CreateConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog log);
    }
}
