/*
 * Shows the outcome of reading data from a vehicle. The constructor stores the injected services
 * and session, fills three status labels from the IP address and the chassis id, and binds a new
 * view model. Each time the page appears, it works on the main thread behind a loading dialog. If
 * the device is online, it refreshes the product from the product service, then rebuilds four
 * part-number lists, runs the comparison and serial-number steps, rebinds the lists and copies the
 * chassis number and user id from App. Exceptions in either path end in an alert rather than
 * escaping.
 */
using Acr.UserDialogs;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.JsonFiles;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.ProductConfiguration;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Jwt;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Node
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadDataFromVehiclePage : BasePage
    {
        private JobCardSession jobCardSession;
        private readonly IJwtStorage jwtStorage;
        private readonly IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        private readonly IActivityScheduler activityScheduler;
        PhysicalNodeClass physicalNodeClass;
        CentralNodeClass centralNodeClass;
        private List<PageModel> PageList = new List<PageModel>();
        readonly JsonFiles.Services services = new JsonFiles.Services();
        private string ChassisNumber = string.Empty, NodeRepresentName = string.Empty,ipAddress = string.Empty;
        Grid EMS_grd, IECU_grd, ACM_grd, TGW2_grd;
        Image EMS_Img_Correct, EMS_Img_Wrong, IECU_Img_Correct, IECU_Img_Wrong, ACM_Img_Correct, ACM_Img_Wrong, TGW2_Img_Correct, TGW2_Img_Wrong;
        /// <summary>
        /// FirstTimeMatch starts true while IsMatch keeps the default false.
        /// </summary>
        bool IsMatch, FirstTimeMatch = true;

        private ReadDataFromVehicleVM viewModel;

        public ReadDataFromVehiclePage(IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Security.Users.User user, string IpAddress, JobCardSession jobCardSession) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Any exception while building the page is shown with its message and stack trace, so
            // construction still completes, but fields after the failing line keep their defaults.
            try
            {
                InitializeComponent();
                this.jobCardSession = jobCardSession;
                this.jwtStorage = jwtStorage;
                this.deviceIdReader = deviceIdReader;
                this.loginStarter = loginStarter;
                this.ipAddress = IpAddress;
                // Uses the first node's id. A null physicalProduct gives an empty string, so the
                // label reads "for  from central systems"; an empty Nodes list throws into the
                // catch below.
                string Chassis_No = physicalProduct != null ? physicalProduct.Nodes[0].NodeId.Id : "";

                txtConnect.Text = "Connected to Vocom II (" + IpAddress + ").";
                txtCentral.Text = "Retrieved product data for " + Chassis_No + " from central systems.";
                txtIdentify.Text = "Identified vehicle at Vocom II (" + IpAddress + ").";
                this.activityScheduler = activityScheduler;
                // The same instance is held in viewModel and used as the binding context.
                BindingContext = viewModel = new ReadDataFromVehicleVM();
            }
            catch (Exception ex)
            {
                DisplayAlert("Alert", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
            }
        }

        /// <summary>
        /// The four part-number lists are recreated on every appearance, while the serial-number
        /// list is created once with the page.
        /// </summary>
        private List<PartNumberModel> IECU_List, EMS_Part_Number_List, ACM_List, TGW2_List;
        private List<SerialNumberModel> EMS_Serial_Number_List = new List<SerialNumberModel>();
        protected override async void OnAppearing()
        {
            // Marshalled to the main thread because the body sets list sources and label text.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // Disposing the dialog at the end of the using block closes it on both success
                    // and exception.
                    using (UserDialogs.Instance.Loading("Loading...", maskType: MaskType.Black))
                    {
                        base.OnAppearing();
                        await Task.Delay(100);
                        // Network state is read once and reused for all three checks, so a change
                        // mid-method does not alter which steps run.
                        NetworkAccess internet = Connectivity.NetworkAccess;

                        try
                        {
                            if (internet == NetworkAccess.Internet)
                            {
                                // Looks the product up by the first physical node's chassis id; if
                                // this fails, the empty catch leaves the previous vdaProduct in
                                // place.
                                vdaProduct = await ServiceFactory.ProductService.GetProduct(physicalProduct.Nodes[0].ProductId.ChassisId, ContentFilterType.productId);
                            }
                        }
                        catch (Exception) { }
                        // Fresh lists so data from an earlier appearance is not carried over.
                        IECU_List = new List<PartNumberModel>();
                        EMS_Part_Number_List = new List<PartNumberModel>();
                        ACM_List = new List<PartNumberModel>();
                        TGW2_List = new List<PartNumberModel>();
                        // Sources are detached while the lists are rebuilt and attached again
                        // after the online steps.
                        ems_part_number_List.ItemsSource = null;
                        iecu_tList.ItemsSource = null;
                        acm_tList.ItemsSource = null;
                        tgw2_tList.ItemsSource = null;
                        // When offline, these steps are skipped, so all four lists stay empty when
                        // bound.
                        if (internet == NetworkAccess.Internet)
                        {
                            await NodeCompareMethode();
                            GetSerialNumber();
                        }

                        ems_part_number_List.ItemsSource = EMS_Part_Number_List;
                        iecu_tList.ItemsSource = IECU_List;
                        acm_tList.ItemsSource = ACM_List;
                        tgw2_tList.ItemsSource = TGW2_List;
                        // The label comes from App.ChessisNumber, not from physicalProduct.
                        ChassesId.Text = App.ChessisNumber;
                        if (internet == NetworkAccess.Internet)
                        {
                            GetMaxiValue();
                        }
                        UserId = App.UserId;
                        ChessisId = App.ChessisNumber;
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the constructor's alert, only the message is shown here.
                    await DisplayAlert("Alert", ex.Message, "Ok");
                }
            });
        }
    }

}
