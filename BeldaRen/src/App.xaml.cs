/*
 * Holds session, user and vehicle state in static fields that other screens read and write, and
 * sets up start-up state before showing the login page. The constructor gives the shared
 * fault-code model four empty lists, seeds stored reference data from a bundled file if none is
 * stored yet, and then opens the login page inside a navigation page. The two click handlers only
 * broadcast MessagingCenter messages, so the pages that subscribe to them decide what happens
 * next.
 */
using System;
using Acr.UserDialogs;
using Torronix.Apis.Logging;
using Torronix.Apis.Security;
using BeldaRen.Model.FaultM;
using Torronix.Apis.Security.Jwt;
using BeldaRen.Interfaces;
using BeldaRen.Services;
using BeldaRen.Views;
using System.Collections.Generic;
using Xamarin.Forms;
namespace BeldaRen
{
    public partial class App : Xamarin.Forms.Application
    {
        public static bool IsOffline = false;
        public static Model.ServerModels.Licences licences = null;
        public static string Bs = string.Empty;
        public static bool ChassisIdDivergence = false;
        public static string JwtToken = string.Empty;
        public static string FlashingLastPage = string.Empty;
        public static string SessionId = string.Empty;
        public static string SelectedModel = string.Empty;
        public static double ScreenHeight = 0;
        public static string UserId = string.Empty;
        public static string ChessisNumber = string.Empty;
        /// <summary>
        /// Starts as the name text of the enum member, not the enum value itself.
        /// </summary>
        public static string ChassisIdDiversion = Constants.ChassisIdDiversion.NodesMatched.ToString();
        public static List<string> MismatchECU = new List<string>();
        public static string TorronixLogFilePath = string.Empty;
        /// <summary>
        /// Guided-diagnostics author lookup by failure code on the GD proxy; BELDAREN_GDPROXY_URL
        /// replaces the proxy's address.
        /// </summary>
        public static string GetAuthorByFailureCodeUrl = (Environment.GetEnvironmentVariable("BELDAREN_GDPROXY_URL") ?? "https://gdproxy.example/gd-proxy-api/v1/") + "GetAuthorByFailureCode";
        public static int user_id = -1;
        public static int workshop_id = -1;
        public static string user_m_id = string.Empty;
        public static string UserContactNo = string.Empty;
        public static string firmwareVersion = string.Empty;
        public static string ConnectedVia = string.Empty;
        public static string vehicle_model = string.Empty;
        public static string sub_model = string.Empty;
        public static string model_year = string.Empty;
        public static string ecu = string.Empty;
        public static string before_flash_sw_part_no = string.Empty;
        public static string after_flash_sw_part_no = string.Empty;
        public static string ecu_id = string.Empty;
        /// <summary>
        /// Set once in the constructor with empty, non-null lists, so code can read or add to them
        /// before any faults arrive.
        /// </summary>
        public static LastDTCModel GlDTCModel { get; set; }
        /// <summary>
        /// The log the platform hands to the constructor, for pages that have no factory of their own.
        /// </summary>
        public static ILog Log { get; private set; }

        ApiServices services = new ApiServices();
        public App(IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, ILog log)
        {
            try
            {
                // Steps run in order; if one throws, the rest, including setting MainPage, are
                // skipped and the catch discards the error.
                InitializeComponent();
                Log = log;
                GlDTCModel = new LastDTCModel();
                GlDTCModel.Last_EmsFaultList = new List<FaultModel>();
                GlDTCModel.Last_IecuFaultList = new List<FaultModel>();
                GlDTCModel.Last_AcmFaultList = new List<FaultModel>();
                GlDTCModel.Last_Tgw2FaultList = new List<FaultModel>();
                // GetData is async void, so the constructor does not wait for the save, and the
                // login page may appear while it is still running.
                GetData();
                MainPage = new NavigationPage(new Login(jwtStorage, deviceIdReader, loginStarter, log));
            }
            catch (System.Exception)
            {
            }
        }
        public async void GetData()
        {
            // Result blocks until the stored data is read; a null or empty value means nothing is
            // stored, so GdJson.txt is read and saved, otherwise the stored copy is kept.
            if (string.IsNullOrEmpty(DependencyService.Get<IGdLocalFile>().GetGdData().Result))
            {
                var data = services.ReadTextFile("GdJson.txt");
                await DependencyService.Get<IGdLocalFile>().SaveGdData(data);
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts

        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps

        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Stop button of the DosingLoader template; sends "StopRoutine" with App as sender to any
        /// subscriber.
        /// </summary>
        private void BtnExitInducementModeTest_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<App>(this, "StopRoutine");
        }

        /// <summary>
        /// Sends "HideAlert" with App as sender; only subscribers to that key react.
        /// </summary>
        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<App>(this, "HideAlert");
        }
    }
}
