/*
 * Combines disposal, priority and identity from shared interfaces with access to the communication
 * interface carrier.
 */
using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    public interface ICommunicationInterfaceAdapter : IDisposable, IPrioritizable, IIdentifiable
    {
        /// <summary>
        /// Return the communication interface name.
        /// </summary>
        /// <returns>Communication interface carrier</returns>
        CommunicationInterfaceCarrier GetCommunicationInterfaceCarrier();
    }
}
