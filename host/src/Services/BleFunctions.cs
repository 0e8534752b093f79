// Stands in for the Android head project's IBleFunctions service and the Bluetooth battery analyser it talks to.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using BeldaRen.Interfaces;
using BeldaRen.Model;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// The battery analyser in Bluetooth range: a scan finds it, a connection gives its firmware
    /// version, and its tests measure the vehicle's electrics (VehicleElectrics) the way the
    /// analyser does: voltage and internal resistance with a load pulse, CCA, SOC and SOH from
    /// them, the voltage stream while the engine is cranked or running, and the charging voltage
    /// at idle and at 2500 rpm with the loads on.
    /// </summary>
    public class BleFunctions : IBleFunctions
    {
        const string AnalyserName = "Battery Analyser BA-100";
        const string AnalyserAddress = "5C:F2:86:4A:19:C3";
        const string FirmwareVersion = "V1.2.0";
        const string NotConnected = "Battery analyser not connected";

        // A scan finds the analyser after this long; the analyser streams a reading this often.
        const int ScanMilliseconds = 1000;
        const int SampleMilliseconds = 600;

        // The load pulse of the battery test, per 12 V, and how long the measurement takes.
        const double PulseAmperes = 20;
        const int MeasureMilliseconds = 1000;

        // The mechanic cranks this long after the starter test begins; the charging test holds 2500 rpm this long.
        const double SecondsBeforeCranking = 1.0;
        const int HoldMilliseconds = 1000;
        const double TestRpm = 2500;

        readonly object gate = new object();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly VehicleElectrics vehicle = new VehicleElectrics();
        bool connected;
        bool climbing;
        bool collecting;
        bool listening;

        double Now => clock.Elapsed.TotalSeconds;

        public void Init()
        {
            lock (gate)
            {
                listening = false;
            }
        }

        public async Task<List<BLEDeviceModel>> GetBleDeviceList()
        {
            await Task.Delay(ScanMilliseconds).ConfigureAwait(false);
            lock (gate)
            {
                return new List<BLEDeviceModel>
                {
                    new BLEDeviceModel
                    {
                        Name = AnalyserName,
                        Address = AnalyserAddress,
                        Type = "LE",
                        Rssi = -61,
                        State = connected ? "Connected" : "Disconnected"
                    }
                };
            }
        }

        public Task<Dictionary<bool, string>> BleConnectDevice(BLEDeviceModel device)
        {
            lock (gate)
            {
                if (device == null || device.Address != AnalyserAddress)
                {
                    return Task.FromResult(new Dictionary<bool, string> { { false, "Unable to connect to " + device?.Name } });
                }

                connected = true;
                return Task.FromResult(new Dictionary<bool, string> { { true, "Connected to " + device.Name } });
            }
        }

        public Task<string> GetFWVersion()
        {
            lock (gate)
            {
                return Task.FromResult(connected ? FirmwareVersion : string.Empty);
            }
        }

        /// <summary>
        /// Sets up the battery to test and reads its voltage: a battery below an empty one's
        /// open-circuit voltage is reported as low.
        /// </summary>
        public Task<string> PerformCCATest(BatteryVoltage batteryVoltage, BatteryPosition batteryPosition, BatteryType batteryType, TestStandard testStandard, string ratedValue)
        {
            lock (gate)
            {
                if (!connected)
                {
                    return Task.FromResult(NotConnected);
                }

                if (!double.TryParse(ratedValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var rated) || rated <= 0)
                {
                    return Task.FromResult("Invalid rated value " + ratedValue);
                }

                var volts = int.Parse(batteryVoltage.ToString().Trim('_', 'V'), CultureInfo.InvariantCulture);
                vehicle.Configure(volts, batteryPosition == BatteryPosition.InVehicle, rated);
                var low = vehicle.TerminalVoltage(Now) < volts / 2 * 1.98;
                return Task.FromResult(low ? "Low voltage test completed" : "Normal test completed");
            }
        }

        /// <summary>
        /// One battery measurement: the voltage, then the voltage under a load pulse, from which
        /// the internal resistance, the CCA the battery can give, its charge and its health.
        /// </summary>
        public async Task<BatteryTest> BatteryTest()
        {
            await Task.Delay(MeasureMilliseconds).ConfigureAwait(false);
            lock (gate)
            {
                if (!connected)
                {
                    return new BatteryTest { message = NotConnected };
                }

                var voltage = vehicle.TerminalVoltage(Now);
                var pulse = PulseAmperes * vehicle.NominalVolts / 12;
                var underLoad = voltage - pulse * vehicle.InternalResistance;
                var resistance = (voltage - underLoad) / pulse;
                var cca = vehicle.CrankingCurrentFrom(voltage, resistance);
                var charge = vehicle.ChargeFromVoltage(voltage) * 100;
                var health = Math.Min(100, cca / vehicle.RatedCca * 100);

                var result = new BatteryTest
                {
                    message = "Success",
                    Voltage = Format(voltage, 2),
                    InrRes = Format(resistance * 1000, 2),
                    CCA = Format(cca, 0),
                    SOC = Format(charge, 0),
                    SOH = Format(health, 0)
                };
                if (health < 60)
                {
                    Status(result, "Replace Battery", "#D32F2F", "ic_wrong.png");
                }
                else if (charge < 60)
                {
                    Status(result, "Good, Recharge", "#F57C00", "ic_right.png");
                }
                else
                {
                    Status(result, "Good Battery", "#388E3C", "ic_right.png");
                }

                return result;
            }
        }

        /// <summary>
        /// The starter test: the engine is off, the mechanic cranks it a moment later and it runs;
        /// the voltage streams while the listener is subscribed.
        /// </summary>
        public Task<string> ClimbTest()
        {
            lock (gate)
            {
                if (!connected)
                {
                    return Task.FromResult(NotConnected);
                }

                vehicle.CrankAt(Now + SecondsBeforeCranking);
                climbing = true;
                return Task.FromResult("Success");
            }
        }

        /// <summary>
        /// The first stage of the charging test waits until the engine runs at idle.
        /// </summary>
        public async Task<string> ChargingTest01()
        {
            double wait;
            lock (gate)
            {
                if (!connected)
                {
                    return NotConnected;
                }

                StartEngine(0);
                vehicle.SetEngine(VehicleElectrics.IdleRpm, false);
                wait = vehicle.SecondsUntilRunning(Now);
            }

            await Task.Delay(TimeSpan.FromSeconds(wait)).ConfigureAwait(false);
            return "Success";
        }

        /// <summary>
        /// The second stage: the charging voltage at idle with the loads off, then at 2500 rpm
        /// with the loads on, and the ripple of the alternator's output.
        /// </summary>
        public async Task<AlternatorTest> ChargingTest02()
        {
            lock (gate)
            {
                if (!connected || !vehicle.EngineRunning(Now))
                {
                    return new AlternatorTest { message = connected ? "Engine is not running" : NotConnected };
                }

                vehicle.SetEngine(TestRpm, true);
            }

            await Task.Delay(HoldMilliseconds).ConfigureAwait(false);
            lock (gate)
            {
                vehicle.Charging(VehicleElectrics.IdleRpm, false, out var unloaded, out _);
                vehicle.Charging(TestRpm, true, out var loaded, out var output);
                var ripple = 2 * vehicle.Ripple(output);
                vehicle.SetEngine(VehicleElectrics.IdleRpm, false);

                var cells = vehicle.NominalVolts / 2;
                var result = new AlternatorTest
                {
                    message = "Success",
                    VoltageType = vehicle.NominalVolts + "V",
                    UnLoadedVoltage = Format(unloaded, 2),
                    LoadedVoltage = Format(loaded, 2),
                    RippelVoltage = Format(ripple * 1000, 0)
                };
                if (unloaded < cells * 2.2 || loaded < cells * 2.15)
                {
                    Status(result, "Charging Voltage Low", "#D32F2F", "ic_wrong.png");
                }
                else if (unloaded > cells * 2.5)
                {
                    Status(result, "Charging Voltage High", "#D32F2F", "ic_wrong.png");
                }
                else if (ripple > 0.5)
                {
                    Status(result, "Ripple Too High", "#D32F2F", "ic_wrong.png");
                }
                else
                {
                    Status(result, "Charging System Normal", "#388E3C", "ic_right.png");
                }

                return result;
            }
        }

        /// <summary>
        /// Streams the voltage of the vehicle, whose engine is started and kept running.
        /// </summary>
        public Task<string> StartVoltageCollection()
        {
            lock (gate)
            {
                if (!connected)
                {
                    return Task.FromResult(NotConnected);
                }

                StartEngine(SecondsBeforeCranking);
                collecting = true;
                return Task.FromResult("Success");
            }
        }

        public Task StopVoltageCollection()
        {
            lock (gate)
            {
                collecting = false;
            }

            return Task.CompletedTask;
        }

        public Task StopTest()
        {
            lock (gate)
            {
                climbing = false;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The next reading the analyser streams: the voltage while it collects or while a
        /// subscribed starter test runs, else nothing.
        /// </summary>
        public async Task<string> ReadData()
        {
            await Task.Delay(SampleMilliseconds).ConfigureAwait(false);
            lock (gate)
            {
                if (connected && (collecting || (climbing && listening)))
                {
                    return Format(vehicle.TerminalVoltage(Now), 2);
                }

                return string.Empty;
            }
        }

        public Task SubscribeListner()
        {
            lock (gate)
            {
                listening = true;
            }

            return Task.CompletedTask;
        }

        public Task UnsubscribeListner()
        {
            lock (gate)
            {
                listening = false;
            }

            return Task.CompletedTask;
        }

        public void Disconnect()
        {
            lock (gate)
            {
                connected = false;
                climbing = false;
                collecting = false;
                listening = false;
            }
        }

        /// <summary>
        /// An engine that is off, with no crank to come, is cranked after the given delay, as
        /// the test's step tells the mechanic to start it.
        /// </summary>
        void StartEngine(double delay)
        {
            if (!vehicle.EngineRunning(Now) && vehicle.SecondsUntilRunning(Now) == 0)
            {
                vehicle.CrankAt(Now + delay);
            }
        }

        static string Format(double value, int decimals)
        {
            return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        static void Status(BatteryTest result, string text, string color, string image)
        {
            result.BattryStatusTxt = text;
            result.BattryStatusTxtColor = color;
            result.BattryStatusImg = image;
        }

        static void Status(AlternatorTest result, string text, string color, string image)
        {
            result.AlternatorStatusTxt = text;
            result.AlternatorStatusColor = color;
            result.AlternatorStatusImg = image;
        }
    }
}
