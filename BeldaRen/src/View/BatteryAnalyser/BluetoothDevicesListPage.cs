/*
 * Builds a view model when the page is created, then on every appearance sets its flags,
 * initialises the IBleFunctions service resolved through DependencyService, starts the device list
 * load, and binds the page to the view model.
 */
using BeldaRen.Interfaces;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using BeldaRen.Model.ServerModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.Users;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothDevicesListPage : ContentPage
    {
        BluetoothDevicesListViewModel VM;
        public BluetoothDevicesListPage(IJwtStorage jwtStorage, User _user, JobCardSession jobcard)
        {

            InitializeComponent();
          
            // The page passes itself to the view model along with the constructor arguments.
            VM = new BluetoothDevicesListViewModel(this, jwtStorage,_user, jobcard);
        }

        protected async override void OnAppearing()
        {

            base.OnAppearing();
            VM.IsBleDeviceListTimerActive = true;
            VM.IsBleLoading = true;
            DependencyService.Get<IBleFunctions>().Init();
            // The lambda is never awaited, so OnAppearing continues without waiting for
            // BleDeviceList to finish.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await VM.BleDeviceList();
                

            });
            this.BindingContext = VM;
        }
    }
}
