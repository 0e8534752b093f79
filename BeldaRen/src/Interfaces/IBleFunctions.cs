using System.Collections.Generic;
using System.Threading.Tasks;
using BeldaRen.Model;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// The Bluetooth battery analyser: finding and connecting it, and running its battery,
    /// starter (climb), alternator (charging) and voltage-wave tests.
    /// </summary>
    public interface IBleFunctions
    {
        void Init();
        Task<List<BLEDeviceModel>> GetBleDeviceList();
        Task<Dictionary<bool, string>> BleConnectDevice(BLEDeviceModel device);
        Task<string> GetFWVersion();
        Task<string> PerformCCATest(BatteryVoltage batteryVoltage, BatteryPosition batteryPosition, BatteryType batteryType, TestStandard testStandard, string ratedValue);
        Task<BatteryTest> BatteryTest();
        Task<string> ClimbTest();
        Task<string> ChargingTest01();
        Task<AlternatorTest> ChargingTest02();
        Task<string> StartVoltageCollection();
        Task StopVoltageCollection();
        Task StopTest();
        Task<string> ReadData();
        Task SubscribeListner();
        Task UnsubscribeListner();
        void Disconnect();
    }
}
