/*
 * Hosts the app's side menu around a job card page that fills the detail pane, and handles every
 * menu action. The constructor stores the login and service dependencies, builds one JobcardPage,
 * wraps it in a NavigationPage, and fills the version and user labels. The menu items reload that
 * same page with a list type and then close the menu. Gd refresh and log upload first check that
 * the network is reachable, run under a loading dialog, and report the outcome in an alert.
 * Sign-out ends on a new Login page built from the stored dependencies.
 */
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.Model.LogFile;
using BeldaRen.Services;
using BeldaRen.View.Jobcard;
using BeldaRen.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Torronix.Apis.Logging;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.Users;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailView : MasterDetailPage
    {
        /// <summary>
        /// Kept so that sign-out can build a Login page with the same storage, reader, starter and
        /// log.
        /// </summary>
        private readonly IJwtStorage jwtStorage;
        private readonly IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        private readonly ILog log;
        private IServiceFactory serviceFactory;
        private User user;
        /// <summary>
        /// The single detail page created in the constructor; menu taps reuse it by reloading its
        /// list rather than creating new pages.
        /// </summary>
        private JobcardPage jobCardPage;
        /// <summary>
        /// MasterDetailView
        /// </summary>
        public MasterDetailView(IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader, ILog log, ILoginStarter loginStarter, IServiceFactory _serviceFactory, User _user,string JobCardType)
        {
            try
            {
                InitializeComponent();
                this.jwtStorage = jwtStorage;
                this.deviceIdReader = deviceIdReader;
                this.loginStarter = loginStarter;
                serviceFactory = _serviceFactory;
                this.log = log;
                this.user = _user;
                // JobCardType sets the page's first list; later menu taps switch it through
                // LoadJobCardList.
                jobCardPage = new JobcardPage(this.jwtStorage, this.deviceIdReader, this.loginStarter, serviceFactory, log, user,JobCardType);
                // The NavigationPage gives the detail pane its own navigation stack and bar.
                Detail = new NavigationPage(jobCardPage);
                string version = DependencyService.Get<IVersionAndBuildNumber>().GetVersionNumber();
                AppV.Text = "App Version  :  " + version;
                // For example, Username "tech" and UserId 42 display as "tech (42)".
                txtUserName.Text = _user.Username + " (" + _user.UserId + ")";
                // Starts with the menu closed so the job card list is shown first.
                IsPresented = false;
            }
            catch (Exception ex)
            {
            }
        }


        private void BtnUpdateGdClicked(object sender, EventArgs e)
        {
            // Loading dialogs and alerts are UI work, so the async lambda is queued on the main
            // thread and the handler returns at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Gd Updating please wait...", null, null, true, Acr.UserDialogs.MaskType.Clear))
                {
                    try
                    {
                        // Probes a public host on port 80 with a 5000 ms limit; when it is
                        // unreachable, no request is sent and the offline alert is shown instead.
                        if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                        {
                            await Task.Delay(100);
                            // The environment variable overrides the base address when set, and
                            // Constants.gdauthor is appended to whichever base is used.
                            string fileURL = (Environment.GetEnvironmentVariable("BELDAREN_GD_API_URL") ?? "https://dal-api.example/api/v1/") + Constants.gdauthor;

                            using (HttpClient httpClient = new HttpClient())
                            {
                            // The 45 minute limit lets a long download finish, where HttpClient's
                            // default limit is 100 seconds.
                            httpClient.Timeout = TimeSpan.FromMinutes(45);
                            // The token in App.JwtToken is sent under the "JWT" scheme.
                            httpClient.DefaultRequestHeaders.Authorization =
                               new AuthenticationHeaderValue("JWT", App.JwtToken);
                            string json = await httpClient.GetStringAsync(fileURL);
                            dynamic response = JsonConvert.DeserializeObject(json);
                            var rootFolder = PCLStorage.FileSystem.Current.LocalStorage;

                            // The raw JSON string is handed to the platform service for storage.
                            await DependencyService.Get<IGdLocalFile>().SaveGdData(json);

                            Acr.UserDialogs.UserDialogs.Instance.Alert("Gd data updated successfully", "Alert", "OK");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Alert", "Device is in offline mode.", "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        // HTTP, timeout and storage failures all end here and show only their
                        // message; the loading dialog closes when the using block exits.
                        Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Error", "OK");
                    }
                }
            });
        }

        private void BtnExitClicked(object sender, EventArgs e)
        {
            // Closing the app is left to the platform implementation found through
            // DependencyService.
            DependencyService.Get<ICloseApplication>().closeApplication();
        }
        private void JobCard_Tapped(object sender, EventArgs e)
        {
            // "Normal" and "Battery" choose which job card list the shared page loads.
            jobCardPage.LoadJobCardList("Normal");
            IsPresented = false;
        }

        private void VehicleHealth_Tapped(object sender, EventArgs e)
        {
           try
            {
                jobCardPage.LoadJobCardList("Battery");
                IsPresented = false;
            }
            catch (Exception ex)
            {
            }
        }

        private async void BtnUpdatelLogClicked(object sender, EventArgs e)
        {
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Uploading log file please wait...", null, null, true, Acr.UserDialogs.MaskType.Clear))
            {
                try
                {
                    if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                    {
                        ApiServices apiServices = new ApiServices();
                        await Task.Delay(100);

                        // The ids come from App's static fields, and the log_file_id that comes
                        // back is shown in the success alert.
                        LogFileResponseModel response = await apiServices.UploadLogFile(App.user_id, App.workshop_id, App.user_m_id);
                        if (response != null)
                        {
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(response.log_file_id + " file uploaded successfully.", "Success!", "Ok");
                        }
                        else
                        {
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(response?.log_file_id + " file not uploaded.", "Failed!", "Ok");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Alert", "Device is in offline mode.", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(ex.Message, "Error", "Ok");
                }
            }
        }

        private async void BtnSignOutClicked(object sender, EventArgs e)
        {
            try
            {
                // Server logout is tried only when the network is reachable, and its exceptions
                // are swallowed, so local sign-out still goes ahead.
                if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                {
                    try
                    {
                        await serviceFactory.Authenticator.LogOut();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Local intent data is deleted first; replacing MainPage then drops this menu and
                // its job card page.
                DependencyService.Get<IRemoveIntentData>().DeleteIntentData();
                App.Current.MainPage = new NavigationPage(new Login(jwtStorage, deviceIdReader, loginStarter, log));
            }
            catch (Exception ex)
            {

            }
        }

        private async void btn_support_Tapped_1(object sender, EventArgs e)
        {
            // Opens the support portal in the system browser.
            await Browser.OpenAsync("https://support-portal.example/login");
        }
    }
}
