/*
 * Lets the user find a diagnostic dongle for the current job card session and connect to it. The
 * discover button starts two searches that both feed AddDongleInList. One subscribes to the VCI
 * device finder and runs only with internet access. The other asks the platform IConnectionRP
 * service for its device list. AddDongleInList skips repeated IP addresses and resizes the list
 * view. Tapping a listed dongle or entering an address by hand passes the IP to the base page's
 * Connect, while Back, the hardware back button and closing the session replace the app's main
 * page with the job card menu after a one-second loader.
 */
using BeldaRen.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Reactive.Subjects;
using Xamarin.Essentials;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security;
using BeldaRen.Interfaces;
using BeldaRen.Factory;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.VciService.Model;
using BeldaRen.Services;
using Acr.UserDialogs;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.VciService.Interfaces;
using Torronix.Apis.Logging.Log4Net;
using System.Linq;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Encoding = System.Text.Encoding;
using BeldaRen.Model.ServerModels;
using BeldaRen.Views;
using BeldaRen.View.BS;
using Newtonsoft.Json;

namespace BeldaRen.View.ConnectDongle
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectDonglePage : BasePage
    {
        private volatile bool _requestStop;
        private ApiServices services;
        /// <summary>
        /// Timer with a 15000 ms (15 second) interval; OnTimerElapsed in this class is written as
        /// its elapsed handler.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(15000);
        /// <summary>
        /// IpAddress and ip hold the address last chosen, from a listed dongle or the manual entry
        /// box, before Connect is called.
        /// </summary>
        private string IpAddress = string.Empty;
        private string dongle_name = string.Empty;
        private string ip = string.Empty;
        bool IsMatch = false;
        private IActivityScheduler activityScheduler;
        private IDisposable vocomSubscription;
        private readonly IJwtStorage jwtStorage;
        private readonly IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        private readonly ILog log;
        private JobCardSession jobCardSession;
        private readonly IVciDeviceFinder vocomFinder;
        private ConnectDongleViewModel viewModel;
        /// <summary>
        /// Backing field of MainDongleList; OnAppearing replaces it with an empty collection each
        /// time the page is shown.
        /// </summary>
        private ObservableCollection<DisDongleModel> mainDongleList;
        /// <summary>
        /// counter and is_obd_searching are both reset at the start of every discovery run.
        /// </summary>
        int counter = 0; bool is_obd_searching = false;
        /// <summary>
        /// Set true while the platform device search runs, and back to false when it returns, when
        /// a dongle is tapped and when the page disappears.
        /// </summary>
        bool stop_searching_method = false;
        private ObservableCollection<DisDongleModel> disDongleModels;
        /// <summary>
        /// The dongle whose Connect button was tapped last, taken from that button's
        /// BindingContext.
        /// </summary>
        DisDongleModel item;

        public ConnectDonglePage(IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, IServiceFactory serviceFactory, ILog log, User user, JobCardSession jobCardSession) : base(serviceFactory, null, user, null)
        {
            // Any exception during setup is turned into an error alert instead of leaving the
            // constructor.
            try
            {
                InitializeComponent();
                BindingContext = viewModel = new ConnectDongleViewModel();
                this.jobCardSession = jobCardSession;
                services = new ApiServices();
                this.jwtStorage = jwtStorage;
                this.deviceIdReader = deviceIdReader;
                this.loginStarter = loginStarter;
                this.log = log;
                // The VOCOM finder is assigned whatever the network access at construction time,
                // so a discovery run once internet access is back can subscribe to it.
                this.vocomFinder = serviceFactory.VciDeviceFinder;
                // The log line and the user name/id title are written only when the device has
                // internet access.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    serviceFactory.Log.Info("Connection page");
                    txtTitle.Text = user.Username + "(" + user.UserId + ")";
                }
                // Turns off the swipe gesture of the master-detail menu, whether that menu is the
                // main page itself or the current page inside a navigation page; otherwise nothing
                // is changed.
                MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;
                if (masterDetailPage != null)
                {
                    masterDetailPage.IsGestureEnabled = false;
                }
                else
                {
                    NavigationPage navigationPage = Application.Current.MainPage as NavigationPage;

                    if (navigationPage != null)
                    {
                        MasterDetailPage detail = navigationPage.CurrentPage as MasterDetailPage;
                        if (detail != null)
                        {
                            detail.IsGestureEnabled = false;
                        }
                    }
                }
                // With a live session, the header fields and the App-wide model values come from
                // the passed session.
                if (jobCardSession != null)
                {
                    txtUdaanId.Text = jobCardSession.session_id;
                    txtStartDate.Text = jobCardSession.start_date?.ToString("dd-MM-yyyy");
                    // A model that has a parent shows the parent's name, so a sub model whose
                    // parent is named P shows P; a model with no parent shows its own name.
                    txtModelName.Text = jobCardSession.vehicle_model.parent == null ? jobCardSession.vehicle_model.name : jobCardSession.vehicle_model.parent.name;
                    txtStatus.Text = jobCardSession.status;
                    // The flash records name the session's model, its sub model and model year.
                    App.vehicle_model = txtModelName.Text;
                    App.sub_model = jobCardSession.vehicle_model.name;
                    App.model_year = jobCardSession.vehicle_model.model_year;

                }
                else if (jobCardSession == null && App.IsOffline)
                {
                    var localData = DependencyService.Get<ILocalData>().GetLocalData("Created_local_jobcard").Result;
                    var obj = JsonConvert.DeserializeObject<BeldaRen.Model.ServerModels.JobCardSession>(localData);
                    txtUdaanId.Text = obj.session_id;
                    txtStartDate.Text = obj.start_date?.ToString("dd-MM-yyyy");
                    txtModelName.Text = obj.vehicle_model.parent == null ? obj.vehicle_model.name : obj.vehicle_model.parent.name;
                    txtStatus.Text = obj.status;

                }

                MessagingCenter.Subscribe<BS6Page, string>(this, "disconnect_dongle", (sender, arg) =>
                {

                });
            }
            catch (Exception ex)
            {
                // The alert is not awaited because a constructor cannot await.
                DisplayAlert("Error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Raises PropertyChanged on every assignment, so bindings follow when the whole collection
        /// is swapped rather than edited.
        /// </summary>
        public ObservableCollection<DisDongleModel> MainDongleList
        {
            get { return mainDongleList; }
            set
            {
                mainDongleList = value;
                OnPropertyChanged("MainDongleList");
            }
        }

        /// <summary>
        /// Re-enables manual IP entry and the manual connect button only when MainDongleList holds
        /// no dongles.
        /// </summary>
        void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (MainDongleList.Count <= 0)
            {
                txtIpAddress.IsEnabled=true;
                BtnConnectDongle.IsEnabled = true;

            }
        }

        /// <summary>
        /// Runs every time the page is shown, so a return to it clears both dongle lists and hides
        /// the loader, icons, spinners and labels of the connect, identify and central steps.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            BtnDiscoverDongle.IsEnabled = true;
            MainDongleList = new ObservableCollection<DisDongleModel>();
            viewModel.DiscoveredDogleLst = new ObservableCollection<DisDongleModel>();

            GrdLoader.IsVisible = false;
            imgConnect.IsVisible = false;
            imgIdentify.IsVisible = false;
            imgCentral.IsVisible = false;

            loaderConnect.IsVisible = false;
            loaderIdentify.IsVisible = false;
            loaderCentral.IsVisible = false;

            txtConnect.IsVisible = false;
            txtIdentify.IsVisible = false;
            txtCentral.IsVisible = false;
            Working = false;
        }

        /// <summary>
        /// Logs out through the base page's authenticator before popping this page off the
        /// navigation stack.
        /// </summary>
        private async void BtnLogout_Clicked(object sender, EventArgs e)
        {
            await serviceFactory.Authenticator.LogOut();
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Stops listening for device announcements and disposes the finder; any exception from
        /// this is swallowed so leaving the page cannot fail here.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                vocomSubscription?.Dispose();
                this.vocomFinder.Dispose();
                stop_searching_method = false;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs one discovery: it clears the list, starts the finder subscription when online, then
        /// awaits the platform search on a background task before restoring the button.
        /// </summary>
        private async void BtnDiscoverDongle_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A new empty collection replaces the old one, so dongles from an earlier run are
                // not kept.
                is_obd_searching = true; counter = 0;
                viewModel.DiscoveredDogleLst = new ObservableCollection<DisDongleModel>();
                Device.BeginInvokeOnMainThread(() =>
                {
                    Working = true;
                    WorkingStatusText = "Discovery Dongle...";
                    BtnDiscoverDongle.IsEnabled = false;
                    BtnDiscoverDongle.Opacity = 0.8f;
                });

                var internet = Connectivity.NetworkAccess;
                if (internet == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    // Not awaited; DiscoverDongle only posts its work to the main thread and
                    // returns, and announcements keep arriving afterwards through the
                    // subscription.
                    DiscoverDongle();
                }
                stop_searching_method = true;

                // The emptiness check runs after the platform search only, so finder announcements
                // that arrive later are not counted in it.
                await Task.Run(async () =>
                {
                    await DiscoverOBD_Dongle();
                    stop_searching_method = false;
                    // When nothing was listed, manual IP entry is enabled and the user is told to
                    // type the address.
                    if (viewModel.DiscoveredDogleLst.Count < 1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            txtIpAddress.IsEnabled = true;
                            BtnConnectDongle.IsEnabled = true;
                            DisplayAlert("Alert", "Enter dongle's 'IP Address' manually", "OK");
                            Working = false;
                        });
                    }
                });
                // Restores the discover button once the awaited platform search has finished,
                // whatever it found.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Working = false;
                    BtnDiscoverDongle.IsEnabled = true;
                    BtnDiscoverDongle.Opacity = 1;
                });
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Adds a dongle unless one with the same IpAddress is already listed, then sizes the list
        /// to its row count. Callers invoke it on the main thread because it changes a bound
        /// collection.
        /// </summary>
        public void AddDongleInList(DisDongleModel dongle)
        {
            try
            {
                DisDongleModel obj = null;
                if ((viewModel.DiscoveredDogleLst != null) && viewModel.DiscoveredDogleLst.Any())
                {
                    obj = viewModel.DiscoveredDogleLst.FirstOrDefault(x => x.IpAddress == dongle.IpAddress);
                }

                if (obj == null)
                {
                    viewModel.DiscoveredDogleLst.Add(dongle);
                }
                // Row height is 90 on tablets and 70 elsewhere; three dongles on a phone give a
                // HeightRequest of 3 × 70 = 210.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    DongleList.HeightRequest = 90 * (viewModel.DiscoveredDogleLst.ToList().Count);
                }
                else
                {
                    DongleList.HeightRequest = 70 * (viewModel.DiscoveredDogleLst.ToList().Count);
                }
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Asks the platform IConnectionRP service for its device list on a background task and
        /// adds each entry as an enabled dongle. A null or empty list adds nothing, and any
        /// exception is swallowed.
        /// </summary>
        public async Task DiscoverOBD_Dongle()
        {
            await Task.Run(async () =>
            {

                try
                {
                    var devLst = await DependencyService.Get<IConnectionRP>().get_device_list();
                    if (devLst != null && devLst.Any())
                    {
                        foreach (var dev in devLst.ToList())
                        {
                            var disDongle = new DisDongleModel
                            {
                                DongleName = dev.DongleName,
                                IpAddress = dev.IpAddress,
                                Enable = true
                            };

                            // Each add is awaited on the main thread in turn, so entries appear in
                            // the order the service returned them.
                            await Device.InvokeOnMainThreadAsync(() => AddDongleInList(disDongle));
                        }
                        return;
                    }
                }
                catch (Exception ex)
                {
                }
            });

        }
        /// <summary>
        /// Subscribes to the VCI device finder on the main thread, replacing any earlier
        /// subscription, and turns each announcement into a list entry.
        /// </summary>
        private async void DiscoverDongle()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    BtnDiscoverDongle.IsEnabled = false;
                    // Clears the base page's physicalProduct before a new search.
                    physicalProduct = null;
                    Working = true;

                    WorkingStatusText = "Discovery Dongle...";

                    // The subscription is kept in a field so that OnDisappearing, or the next
                    // discovery run, can dispose it and stop listening for announcements.
                    vocomSubscription?.Dispose();
                    // Subscribe takes three callbacks: one per announced device, one for an error
                    // and one for completion of the announcement stream.
                    vocomSubscription = vocomFinder.Subscribe(deviceEvent =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // Null events are skipped; others are copied into an enabled entry
                                // with a fixed display name and the device's id, IP, status,
                                // package version and serial number.
                                if (deviceEvent != null)
                                {
                                    var disDongle = new DisDongleModel
                                    {
                                        DeviceStatus = deviceEvent.VciDevice.DeviceStatus,
                                        DongleId = deviceEvent.VciDevice.DeviceId,
                                        DongleName = "Vocom II",
                                        IpAddress = deviceEvent.VciDevice.IP.ToString(),
                                        PackageVersion = deviceEvent.VciDevice.PackageVersion,
                                        SerialNumber = deviceEvent.VciDevice.SerialNumber,
                                        Enable = true
                                    };

                                    AddDongleInList(disDongle);
                                }
                            }
                            catch (Exception ex)
                            {
                                DisplayAlert("Alert", ex.Message, "OK");
                            }
                        });
                    }, ex =>
                    {
                        // On an error the inline alert panel shows the message, the discover
                        // button is enabled again, a dialog is shown and the message and stack
                        // trace are logged.
                        alert.IsVisible = true;
                        this.txt.Text = ex.Message;
                        Working = false;
                        BtnDiscoverDongle.IsEnabled = true;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Error when listening for VOCOM announcements", ex.Message, "OK");
                        });
                        serviceFactory.Log.Error("Message : " + ex.Message + " \nStackTrace : " + ex.StackTrace);


                    }, () =>
                    {
                        Working = false;
                        BtnDiscoverDongle.IsEnabled = true;

                    });

                }

                catch (Exception ex)
                {
                }
            });
        }


        /// <summary>
        /// Shows the loader, waits one second, disposes any activity scheduler and then makes a new
        /// navigation page holding the job card menu in "Normal" mode the app's main page, which
        /// drops this page's navigation stack.
        /// </summary>
        private void BackClicked(object sender, System.EventArgs e)
        {
            Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Working = true;
                    WorkingStatusText = "loading jobcard list...";
                    GrdLoader.IsVisible = false;
                });
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    activityScheduler?.Dispose();
                    Application.Current.MainPage = new NavigationPage(new View.Menu.MasterDetailView(jwtStorage,
                                                                                                          deviceIdReader,
                                                                                                                  log,
                                                                                                               loginStarter,
                                                                                                              serviceFactory,
                                                                                                                        user,
                                                                                                                        "Normal"));
                    Working = false;
                });
            });
        }

        /// <summary>
        /// Does the same as BackClicked and returns true, so the platform's own back navigation is
        /// cancelled and only the main page replacement takes place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Working = true;
                    WorkingStatusText = "loading jobcard list...";
                    GrdLoader.IsVisible = false;
                });
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    activityScheduler?.Dispose();
                    Application.Current.MainPage = new NavigationPage(new View.Menu.MasterDetailView(jwtStorage,
                                                                                                          deviceIdReader,
                                                                                                                  log,
                                                                                                               loginStarter,
                                                                                                              serviceFactory,
                                                                                                                        user,
                                                                                                                        "Normal"));
                    Working = false;
                });
            });
            return true;
        }
        /// <summary>
        /// Maps four exact node strings to fixed labels; any other string, null included, falls to
        /// the default and gives "NA". For example "(6.2.0)" returns "IECU".
        /// </summary>
        public string GetECU(string Node)
        {
            string ECU = string.Empty;

            switch (Node)
            {
                case "(1.1.0)":
                    ECU = "EMS";
                    break;
                case "(6.2.0)":
                    ECU = "IECU";
                    break;
                case "(2.1.0)":
                    ECU = "ACM";
                    break;
                case "(12.1.0)":
                    ECU = "TGW2";
                    break;
                default:
                    ECU = "NA";
                    break;

            }
            return ECU;
        }

        /// <summary>
        /// Runs product identification on a thread-pool thread and blocks there until the
        /// identifier's observable reports an error or completes. It then throws the recorded
        /// exception or returns the product built from the collected nodes.
        /// </summary>
        private async Task<Torronix.Apis.Domain.Products.Product> IdentifyVehicle()
        {
            return await Task.Run(() =>
            {
                var productIdentifier = new ProductIdentifier(activityScheduler, serviceFactory.Log);

                var nodes = new List<Torronix.Apis.Domain.Products.Node>();
                Torronix.Apis.Domain.Products.Product product = null;
                // Set once by either the error or the completion callback, which releases the
                // WaitOne below.
                var resetEvent = new AutoResetEvent(false);
                Exception exception = null;
                productIdentifier.Observable.Subscribe(
                    x => { nodes.AddRange(x); },
                    ex =>
                    {
                        exception = ex;
                        resetEvent.Set();
                    },
                    () =>
                    {
                        // The product id is taken from the first collected node whose ProductId
                        // carries a chassis id.
                        var productId = nodes.FirstOrDefault(node => node.ProductId?.ChassisId != null)?.ProductId;
                        if (productId == null)
                        {
                            // The exception is only recorded here and is thrown after WaitOne
                            // returns, on the Task.Run thread.
                            exception = new Exception("Unable to read out chassis id from the product.");
                        }

                        product = new Torronix.Apis.Domain.Products.Product(productId);

                        foreach (var node in nodes)
                        {
                            product.AddNode(node);
                        }

                        resetEvent.Set();
                    });

                // Not awaited; the WaitOne below is what waits for the identification result.
                productIdentifier.ExecuteAsync();

                // Blocks the current thread until a callback signals, which is why the whole body
                // runs inside Task.Run and not on the UI thread.
                resetEvent.WaitOne();

                if (exception != null)
                {
                    throw exception;
                }
                return product;
            });


        }

        /// <summary>
        /// Connects to the dongle bound to the tapped button, and afterwards sets App.Bs from the
        /// session's model name.
        /// </summary>
        private async void ConnectClick(object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        item = new DisDongleModel();
                        var obj = sender as Button;
                        item = obj.BindingContext as DisDongleModel;
                        // A button without a DisDongleModel context does nothing.
                        if (item == null)
                        { return; }

                        stop_searching_method = false;
                        IpAddress = ip = item.IpAddress;

                        Working = false;

                        var internet = Connectivity.NetworkAccess;
                        if (internet == Xamarin.Essentials.NetworkAccess.Internet)
                        {
                            serviceFactory.Log.Info("--- Connection start ---");
                        }
                        // Marks the chosen dongle as not enabled before the connection starts.
                        item.Enable = false;
                        if (internet == Xamarin.Essentials.NetworkAccess.Internet)
                        {
                            serviceFactory.Log.Info("--- Connection finish ---");
                        }
                        await Connect(ip);
                        // Chosen after Connect returns: a model name containing "BSVI" sets App.Bs
                        // to "BS6", and any other name sets "BS4".
                        if (txtModelName.Text.Contains("BSVI"))
                        {
                            App.Bs = "BS6";
                        }
                        else { App.Bs = "BS4"; }

                    }
                    catch (Exception ex)
                    {
                        // The alert shows both the message and the stack trace of the failure.
                        DisplayAlert("Error", ex.Message + "\n\n" + ex.StackTrace, "OK");

                    }

                });

        }

        /// <summary>
        /// Disposes any activity scheduler before popping this page.
        /// </summary>
        private async void BtnExit_Clicked(object sender, System.EventArgs e)
        {
            activityScheduler?.Dispose();

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Hides the inline alert panel that the finder's error callback shows.
        /// </summary>
        private async void BtnOk_Clicked(object sender, System.EventArgs e)
        {
            alert.IsVisible = false;
        }

        /// <summary>
        /// Connects to whatever is typed in the IP box; the text is passed on as entered, with no
        /// check of its format.
        /// </summary>
        private void BtnConnectDongle_Clicked(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Working = false;
                    IpAddress = txtIpAddress.Text;
                    await Connect(txtIpAddress.Text);

                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                });
            }
        }
        /// <summary>
        /// Shows a loader, waits one second, disposes any activity scheduler and asks the server to
        /// close the session identified by App.SessionId.
        /// </summary>
        private async void CloseSession_Tapped(object sender, System.EventArgs e)
        {
            await Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Working = true;
                    WorkingStatusText = "closing jobcard...";
                    GrdLoader.IsVisible = false;
                });
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    activityScheduler?.Dispose();
                    // The request body carries only the status "closed".
                    var closeSession = new CloseSession() { status = "closed" };
                    // Closes the session identified by App.SessionId off the UI thread. A null
                    // response keeps the user on this page and shows an alert.
                    var response = await Task.Run(() => services.CloseSession(closeSession, App.SessionId));
                    if (response != null)
                    {
                        Application.Current.MainPage = new NavigationPage(new View.Menu.MasterDetailView(jwtStorage,
                                                                                                       deviceIdReader,
                                                                                                                        log,
                                                                                                     loginStarter,
                                                                                                    serviceFactory,
                                                                                                              user,
                                                                                                              "Normal"));
                        Working = false;
                    }
                    else
                    {
                        DisplayAlert("Alert", "This jobcard not closing.", "Ok");
                    }

                });
            });
        }
    }

}
