using System;
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService
{
    /// <summary>
    ///     Unsubscriber implementation of IDisposable.
    ///     Use by DeviceFinder.Subscribe to remove the subscription (Observer) when Dispose() is called.
    /// </summary>
    internal class VciDeviceFinderUnsubscriber : IDisposable
    {
        private readonly VciDeviceFinder vciDeviceFinder;
        private readonly IObserver<DeviceEvent> observer;

        internal VciDeviceFinderUnsubscriber(VciDeviceFinder vciDeviceFinder, IObserver<DeviceEvent> observer)
        {
            this.vciDeviceFinder = vciDeviceFinder;
            this.observer = observer;
        }

        public void Dispose()
        {
            vciDeviceFinder.Unsubscribe(observer);
        }
    }
}
