/*
 * Contract for a disposable finder that pushes DeviceEvent values to observers, lists the
 * connected devices and looks one up by IP.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService.Interfaces
{
    public interface IVciDeviceFinder : IObservable<DeviceEvent>, IDisposable
    {
        List<IVciDevice> GetConnectedDevices();
        IVciDevice GetConnectedDevice(string ip);
    }
}
