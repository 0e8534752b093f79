/*
 * Lets the user pick a BLE battery analyser from a scanned list, connect to it and run a CCA test
 * with the battery details from the job card. BleDeviceList asks the platform BLE service for
 * devices on the main thread until it gets a non-empty list, and StartTimer reruns it every 10
 * seconds while IsBleDeviceListTimerActive is true. SelectBleDeviceCommand clears both flags to
 * stop scanning, connects, waits for a firmware version and parses the job card's battery fields
 * into enums. It then runs the test and opens BS6Page on "Normal test completed". IsBleLoading
 * acts both as the scan loop's condition and as the loading indicator.
 */
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BS;
using BeldaRen.ViewModels;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Windows.Input;
using Acr.UserDialogs;
using System.Net.Http;
using BeldaRen.Services;
using Torronix.Apis.Security.Users;
using Torronix.Apis.Security.Jwt;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    public class BluetoothDevicesListViewModel : BaseViewModel
    {
        JobCardSession jobcard;
        User user;
        readonly IJwtStorage jwtStorage;
        /// <summary>
        /// Both flags start true, so scanning runs as soon as BleDeviceList or StartTimer is
        /// called; any exception here is swallowed.
        /// </summary>
        public BluetoothDevicesListViewModel(Page page, IJwtStorage jwtStorage, User _user, JobCardSession jobCardSession) : base(page)
        {
            try
            {
                this.jwtStorage = jwtStorage;
                user = _user;
                MainDeviceList = new List<BLEDeviceModel>();
                DeviceList = new List<BLEDeviceModel>();
                IsBleLoading = true;
                IsBleDeviceListTimerActive=true;
                jobcard = jobCardSession;
            }
            catch (Exception t)
            {
            }
        }

        /// <summary>
        /// Holds the latest scan result; DeviceList, the bound list, is then set to this same list
        /// instance.
        /// </summary>
        public List<BLEDeviceModel> MainDeviceList { get; set; }

        List<BLEDeviceModel> _DeviceList;
        public List<BLEDeviceModel> DeviceList
        {
            get { return _DeviceList; }
            set
            {
                _DeviceList = value;
                OnPropertyChanged("DeviceList");
            }
        }

        bool _IsBleLoading;
        public bool IsBleLoading
        {
            get { return _IsBleLoading; }
            set
            {
                _IsBleLoading = value;
                OnPropertyChanged("IsBleLoading");
            }
        }

        private bool _IsBleDeviceListTimerActive;
        public bool IsBleDeviceListTimerActive
        {
            get { return _IsBleDeviceListTimerActive; }
            set
            {
                _IsBleDeviceListTimerActive = value;
                OnPropertyChanged("IsBleDeviceListTimerActive");
            }
        }

        public async Task BleDeviceList()
        {
            // The work is queued on the main thread and this method returns at once, so awaiting
            // BleDeviceList does not wait for the scan to finish.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    IsBleLoading = true;
                    // There is no delay between scans: a null or empty result starts the next
                    // request at once, until a non-empty list arrives or IsBleLoading is set false
                    // elsewhere.
                    while (IsBleLoading)
                    {
                        MainDeviceList = await DependencyService.Get<IBleFunctions>().GetBleDeviceList();
                        DeviceList = new List<BLEDeviceModel>();
                        DeviceList = MainDeviceList;
                        if (MainDeviceList != null && MainDeviceList.Count != 0)
                        {
                            IsBleLoading = false;
                        }
                    }
                }
                catch (Exception j)
                {
                    IsBleLoading = false;
                    UserDialogs.Instance.Alert(j.Message, "Alert!", "Ok");
                }
            });
        }

        public async Task StartTimer()
        {
            try
            {
                // The callback runs every 10 seconds, and returning false stops the timer, so
                // clearing IsBleDeviceListTimerActive ends it at the next tick.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (IsBleDeviceListTimerActive)
                        {
                            await BleDeviceList();
                        }
                    });
                    return IsBleDeviceListTimerActive;
                });
            }
            catch (Exception r)
            {
            }
        }

        public ICommand SelectBleDeviceCommand
        {
            get
            {
                return new Command(async (object arg) =>
                {
                    try
                    {
                        // Clearing both flags stops the scan loop and the timer before the
                        // connection attempt begins.
                        IsBleLoading = false;
                        IsBleDeviceListTimerActive = false;
                        // An argument that is not a BLEDeviceModel throws InvalidCastException,
                        // which is handled by the catch below.
                        BLEDeviceModel device = (BLEDeviceModel)arg;
                        bool fwCancelled = false;
                        // Cancel only sets fwCancelled, which ends the firmware wait loop; it does
                        // not stop a connection attempt already in progress.
                        using (UserDialogs.Instance.Loading($"Connecting to \n{device.Name}, \n{device.Address}", () => fwCancelled = true, "Cancel", true, MaskType.Black))
                        {
                            await Task.Delay(200);
                            var response = await DependencyService.Get<IBleFunctions>().BleConnectDevice(device);
                            // The response is keyed by bool: a true key means connected, and a
                            // false key carries the error text shown to the user.
                            if (response.ContainsKey(true))
                            {
                                string fwVersion = string.Empty;
                                fwVersion = await DependencyService.Get<IBleFunctions>().GetFWVersion();
                                // Retries with no limit until a firmware version string arrives,
                                // stopping any running test and voltage collection between tries;
                                // the user can cancel the wait from the loading screen.
                                while (string.IsNullOrEmpty(fwVersion) && !fwCancelled)
                                {
                                    fwVersion = await DependencyService.Get<IBleFunctions>().GetFWVersion();
                                    if (string.IsNullOrEmpty(fwVersion))
                                    {
                                        await DependencyService.Get<IBleFunctions>().StopTest();
                                        await DependencyService.Get<IBleFunctions>().StopVoltageCollection();
                                        await Task.Delay(200);
                                    }
                                }
                                // This check fails only when the user cancelled the wait; in that
                                // case nothing more happens and the loading overlay closes.
                                if (!string.IsNullOrEmpty(fwVersion))
                                {
                                    App.firmwareVersion = fwVersion;
                                    // Enum names are built from the job card text: the voltage
                                    // gets a "_" prefix (12 becomes "_12"), hyphens are removed
                                    // from the position and spaces from the type, and the standard
                                    // is used as is. A name that does not match throws
                                    // ArgumentException, which is caught below.
                                    var batteryVoltage = (BatteryVoltage)Enum.Parse(typeof(BatteryVoltage), "_" + jobcard.battery_voltage);
                                    var batteryPosition = (BatteryPosition)Enum.Parse(typeof(BatteryPosition), jobcard.battery_position.Replace("-", string.Empty));
                                    var batteryType = (BatteryType)Enum.Parse(typeof(BatteryType), jobcard.battery_type.Replace(" ", string.Empty));
                                    var testStandard = (TestStandard)Enum.Parse(typeof(TestStandard), jobcard.battery_standard);

                                    var result = await DependencyService.Get<IBleFunctions>().PerformCCATest(batteryVoltage, batteryPosition, batteryType,
                                        testStandard, jobcard.rated_value);
                                    // Only this exact result text counts as success; any other
                                    // text is shown in an alert and the user stays on the list.
                                    if (result == "Normal test completed")
                                    {
                                        DeviceList = new List<BLEDeviceModel>();
                                        DeviceList = MainDeviceList;

                                        App.ConnectedVia = "BA";
                                        await page.Navigation.PushAsync(new BS6Page(jwtStorage, null, null, null, null, null, null, user, jobcard));
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.Alert(result, "Alert!", "Ok");
                                    }
                                }
                            }
                            else
                            {
                                if (response.ContainsKey(false))
                                {
                                    UserDialogs.Instance.Alert(response[false], "Alert!", "Ok");
                                }
                                else
                                {
                                    UserDialogs.Instance.Alert("Failed to connect to device", "Alert!", "Ok");
                                }
                            }
                        }
                    }
                    catch (Exception t)
                    {
                        // Loading is hidden explicitly here, and both flags are cleared so
                        // scanning does not resume after a failure.
                        IsBleLoading = false;
                        IsBleDeviceListTimerActive = false;
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert("Exception", t.Message, "OK");
                    }
                });
            }
        }
    }
}
