/*
 * Xamarin.Forms page that lists job card sessions and sends a tapped session either to a dongle
 * connection page or, in health-checkup mode, through Bluetooth and location checks to a Bluetooth
 * device list. The constructor's Type argument sets Title, and that Title string is then the mode
 * flag read by OnAppearing, list_ItemTapped and AddNewJobCardClick. OnAppearing loads sessions
 * through the view model, and LoadJobCardList filters the loaded MinJobCardList by
 * is_battery_analyzer, keeping one entry per id. The security, logging and user objects given to
 * the constructor are passed on to the pages this one opens.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Content;
using Android.Provider;
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.View.BatteryAnalyser;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Torronix.Apis.Logging;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.Users;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ApiServices = BeldaRen.Services.ApiServices;

namespace BeldaRen.View.Jobcard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobcardPage : ContentPage
    {
        ApiServices services;
        readonly JobcardViewModel viewModel;
        readonly IServiceFactory serviceFactory;
        readonly User user;

        readonly IJwtStorage jwtStorage;

        readonly Torronix.Apis.Security.IDeviceIdReader deviceIdReader;
        readonly ILoginStarter loginStarter;
        readonly ILog log;

        /// <summary>
        /// Any exception during setup is swallowed, so a failure leaves the remaining fields unset
        /// instead of stopping page creation. Any Type other than "Normal", including null, gives
        /// the checkup title.
        /// </summary>
        public JobcardPage(IJwtStorage jwtStorage, Torronix.Apis.Security.IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, IServiceFactory _serviceFactory, ILog log, User _user, string Type)
        {
            try
            {
                InitializeComponent();
                serviceFactory = _serviceFactory;
                user = _user;
                this.jwtStorage = jwtStorage;
                this.deviceIdReader = deviceIdReader;
                this.loginStarter= loginStarter;
                this.log = log;
                BindingContext = viewModel = new JobcardViewModel();
                services = new ApiServices();
                if (Type == "Normal")
                    Title = "JobCard";
                else
                    Title = "Vehicle Health Checkup";
            }
            catch (Exception ex)
            {
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            viewModel.Working = true;
            await viewModel.GetJobCardList();
            // Only checkup mode filters here; in JobCard mode the list stays as GetJobCardList
            // left it.
            if (Title != "JobCard")
            {
                LoadJobCardList("Battery");
            }
            viewModel.Working = false;
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // Clears the selection so no row stays selected when the page is shown again.
                list.SelectedItem = null;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rewrites both JobCardList and Title, so it also switches how taps and the add button
        /// behave. Type must be exactly "Normal" or "Battery"; any other value changes nothing.
        /// Example: two ACTIVE entries with id 5 under "Battery" collapse to the first one in list
        /// order.
        /// </summary>
        public void LoadJobCardList(string Type)
        {
            try
            {
                // The loading dialog is disposed when the using block ends, also when an exception
                // escapes to the empty catch below.
                using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                {
                    var tempList = viewModel.MinJobCardList;
                    switch (Type)
                    {
                        case "Normal":
                            Title = "JobCard";
                            viewModel.JobCardList = new ObservableCollection<JobCardSession>(
        tempList.Where(x => x.is_battery_analyzer == "INACTIVE")
                .GroupBy(x => new { x.is_battery_analyzer, x.id })                      // group    
                .Select(g => g.First())                                // pick one item of each group
                .ToList());
                            break;
                        case "Battery":
                            Title = "Vehicle Health Checkup";
                            viewModel.JobCardList = new ObservableCollection<JobCardSession>(
        tempList.Where(x => x.is_battery_analyzer == "ACTIVE")
                .GroupBy(x => new { x.is_battery_analyzer, x.id })                      // group    
                .Select(g => g.First())                                // pick one item of each group
                .ToList());
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }

        async void list_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var item = (e.Item as JobCardSession);
            // Both values are stored on App before either branch, so they are set whichever page
            // opens next.
            App.SessionId = item.id;
            App.SelectedModel = item.vehicle_model.parent.name;
            if (Title == "JobCard")
            {

                await Navigation.PushAsync(new BeldaRen.View.ConnectDongle.ConnectDonglePage(jwtStorage, deviceIdReader, loginStarter, serviceFactory, log, user, item));
            }
            else
            {

                var current = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;

                var LocStatus = Xamarin.Forms.DependencyService.Get<ILocation>().IsLocationServiceEnabled();
                App.ConnectedVia = "BA";
                // Bluetooth is checked before location and at most one prompt is shown per tap;
                // the device list opens only when both are already on, so after enabling one the
                // user must tap again.
                if (!current.IsEnabled)
                {
                    var a = await Application.Current.MainPage.DisplayAlert("Alert", "Do you want to Enable Bluetooth?", "Yes", "No");
                    if (a)
                    {
                        await OpenBluetoothSettings();
                    }
                }
                else if(!LocStatus)
                {
                    var a = await Application.Current.MainPage.DisplayAlert("Alert", "Do you want to Enable Location?", "Yes", "No");
                    if (a)
                    {
                        Xamarin.Forms.DependencyService.Get<ILocation>().OpenLocationSetting();
                    }
                } 
                else
                {
                    await Navigation.PushAsync(new BluetoothDevicesListPage(jwtStorage, user, item));
                }
            }

        }

        async void AddNewJobCardClick(System.Object sender, System.EventArgs e)
        {
            // Online state is decided by reaching a public host on port 80 within 5000 ms; the
            // popup gets true in checkup mode.
            bool isConnected = await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000);
            if (isConnected)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new ModelPopupPage(jwtStorage, deviceIdReader, loginStarter, serviceFactory, log, user, Title != "JobCard"), true);
            }
            else
            {
                await DisplayAlert("Alert", "Device is in offline mode.", "Ok");
            }
        }
        void btnExit_Clicked(System.Object sender, System.EventArgs e)
        {
            // Closing is left to the platform implementation of ICloseApplication.
            Xamarin.Forms.DependencyService.Get<ICloseApplication>().closeApplication();
        }

        /// <summary>
        /// Starts the system Bluetooth settings screen from the application context, which Android
        /// requires the NewTask flag for; it returns at once without waiting for the user's choice.
        /// </summary>
        private async Task OpenBluetoothSettings()
        {
            Intent intent = new Intent();
            intent.SetAction("android.settings.BLUETOOTH_SETTINGS");
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

    }
}
