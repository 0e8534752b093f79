/*
 * Code-behind for a diagnostics page that either shows ECU diagnostic controls or, when
 * App.ConnectedVia is "BA", fills job-card fields and shows the battery-analyzer panel instead.
 * GetRP1210DTC reads fault codes through the IConnectionRP implementation resolved by
 * DependencyService. InitDtc turns the returned two-column table into FaultModel entries and adds
 * descriptions from a dataset JSON kept in Preferences. It then publishes the entries on the main
 * thread through the EMS, IECU and ACM list properties and appends an offline record to the
 * "LocalDtcRead" local file. The injected services, products, user and job-card session are held
 * in fields so the button handlers can pass them on to the pages they open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.Model.FaultM;
using BeldaRen.Model.ServerModels;
using BeldaRen.Models;
using BeldaRen.Services;
using BeldaRen.View.BS6.AdvanceDiagnostic;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.View.FaultList;
using BeldaRen.ViewModels;
using BeldaRen.Views;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.Users;
using Torronix.Apis.Security;

namespace BeldaRen.View.BS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BS6Page : BasePage
    {
        /// <summary>
        /// These injected services are kept only to be forwarded to pages opened from here; the BA
        /// branch of the constructor stores only jwtStorage, so the other three stay null there.
        /// </summary>
        readonly IJwtStorage jwtStorage;
        readonly IDeviceIdReader deviceIdReader;
        readonly ILoginStarter loginStarter;

        readonly IActivityScheduler activityScheduler;
        private User LoginUser { get; set; }

        /// <summary>
        /// Read by the BA branch of the constructor to fill the job-card text fields, and forwarded
        /// to the fault-list and live-parameter pages.
        /// </summary>
        JobCardSession jobCardSession;
        #region Variable Decleration
        /// <summary>
        /// Backing fields for the three fault-list properties; each starts empty and InitDtc
        /// replaces it with a new list rather than changing it in place.
        /// </summary>
        private List<FaultModel> emsFaultList = new List<FaultModel>();
        private List<FaultModel> iecuFaultList = new List<FaultModel>();
        private List<FaultModel> acmFaultList = new List<FaultModel>();
        private ApiServices services;
        /// <summary>
        /// Also the page's BindingContext, assigned before either branch of the constructor runs.
        /// </summary>
        readonly BSViewModel viewModel;
        Model.ServerModels.DtcModel UploadDTCList = new Model.ServerModels.DtcModel();
        #endregion
        #region Bariable BS6 Methods
        /// <summary>
        /// Every parameter is optional and defaults to null; the service factory, products and user
        /// also go to BasePage. The non-BA branch stores the services, calls ReadFaults and hides
        /// the BA panel, while the BA branch copies job-card values into the text fields, hides
        /// EcuDiagnostic and shows the battery-analyzer grid.
        /// </summary>
        public BS6Page(IJwtStorage jwtStorage = null, IDeviceIdReader deviceIdReader = null, ILoginStarter loginStarter = null, IActivityScheduler activityScheduler = null , IServiceFactory serviceFactory = null, Product vdaProduct = null, Product physicalProduct = null, User user = null, JobCardSession jobCardSession=null)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                this.BindingContext = viewModel = new BSViewModel();
                if (App.ConnectedVia != "BA")
                {
                    this.jobCardSession = jobCardSession;
                    this.jwtStorage = jwtStorage;
                    this.deviceIdReader = deviceIdReader;
                    this.loginStarter = loginStarter;
                    this.activityScheduler = activityScheduler;
                    LoginUser = user;
                    services = new ApiServices();
                    ReadFaults();
                    BA.IsVisible = false;
                }
                else
                {
                    this.jobCardSession = jobCardSession;
                    this.jwtStorage = jwtStorage;
                    LoginUser = user;
                    // From here on jobCardSession, its job_card and its vehicle_model must be
                    // non-null, or the exception falls to the catch below.
                    ChessisIdTxt.Text = jobCardSession.job_card.chasis_id;
                    txtJBNo.Text = jobCardSession.job_card.job_card_name;
                    txtModel.Text = jobCardSession.vehicle_model.name;
                    txtKM_Covered.Text = Convert.ToString(jobCardSession.job_card.km_covered);
                    txtRegistrationNumber.Text = jobCardSession.job_card.registration_no;
                    txtChassis_id.Text = jobCardSession.job_card.chasis_id;
                    txtComplaints.Text = jobCardSession.job_card.complaints;
                    EcuDiagnostic.IsVisible = false;
                    grdBatteryAnalyzer.IsVisible = true;
                    BA.IsVisible = true;
                    img_connect_vai.Source = "ic_bluetooth_white.png";
                    txt_version.Text = App.firmwareVersion;
                }
            }
            catch (Exception ex)
            {
                // A failure during setup is written to debug output and shown in an alert posted
                // to the main thread, and the constructor does not rethrow, so the page is still
                // created.
                System.Diagnostics.Debug.WriteLine(ex);
                Device.BeginInvokeOnMainThread(async () => await DisplayAlert("Alert", ex.Message, "Ok"));
            }
           



        }
        #endregion
        #region Variable Decleration

        /// <summary>
        /// Passes the four arguments straight to the platform ReadDtc and returns its response; any
        /// exception yields null, so a caller must check for null before using the result.
        /// </summary>
        public async Task<ReadDtcResponseModel> GetRP1210DTC(string read_dtc_index, string txHeader, string rxHeader, string protocol)
        {
            try
            {
                ReadDtcResponseModel response = await DependencyService.Get<IConnectionRP>().ReadDtc(read_dtc_index, txHeader, rxHeader, protocol);
                return response;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Every failure is caught below and shown to the user in an alert.
        /// </summary>
        public async Task InitDtc(string ECU, string dataset, ReadDtcResponseModel dtc_response)
        {
            try
            {
                // dataset_list stays empty when no dataset JSON is saved, which makes every
                // description fall back to the not-found text below.
                List<DatasetDetail> dataset_list = new List<DatasetDetail>();
                List<FaultModel> dtc_list;
                var dataset_string = Preferences.Get("DtcDatasets", "");
                if (!string.IsNullOrEmpty(dataset_string))
                {
                    // The stored JSON is read dynamically: its "dtcs" object is indexed by the
                    // dataset name, and that entry is converted to a list of DatasetDetail holding
                    // code and description.
                    dynamic response_json = JsonConvert.DeserializeObject<object>(dataset_string);
                    var value_list = response_json["dtcs"][dataset];
                    dataset_list = value_list.ToObject<List<DatasetDetail>>();
                   


                }
                dtc_list = new List<FaultModel> { };
                List<DtcListModel> local_dtc = new List<DtcListModel> { };
                // dtcs is a two-dimensional array where column 0 holds the fault code and column 1
                // a status string such as "Active:LampOn".
                int rows = dtc_response.dtcs.GetLength(0);
                int columns = dtc_response.dtcs.GetLength(1);

                for (int i = 0; i <= rows - 1; i++)
                {
                    FaultModel dtcListModel = new FaultModel();
                    string dtcName = dtc_response.dtcs[i, 0];
                    // Rows whose code is null or empty are skipped, so they reach neither the
                    // displayed list nor the offline record.
                    if (!string.IsNullOrEmpty(dtcName))
                    {

                        string str = string.Empty;
                        dtcListModel.Identifier.FailureName = dtcName.ToString();
                        for (int j = 0; j <= 0; j++)
                        {
                            // Example: "Inactive:LampOff" splits into "Inactive" and "LampOff",
                            // giving status Inactive with green color and lamp LampOff with green
                            // color; a word other than these leaves that status and its color
                            // unset.
                            string[] ssizes = dtc_response.dtcs[i, 1].ToString().Split(':');
                            // An ECU name other than EMS, IECU or ACM leaves NodeId as the
                            // FaultModel created it.
                            if (ECU == "EMS")
                            {
                                dtcListModel.NodeId = new Model.FaultM.NodeId { Id = "(1.1.0)" };
                            }
                            else if (ECU == "IECU")
                            {
                                dtcListModel.NodeId = new Model.FaultM.NodeId { Id = "(6.2.0)" };
                            }
                            else if (ECU == "ACM")
                            {
                                dtcListModel.NodeId = new Model.FaultM.NodeId { Id = "(2.1.0)" };
                            }
                            if (ssizes[0] == "Active")
                            {
                                dtcListModel.FaultStatus.StatusColor = "#FF0000";
                                dtcListModel.FaultStatus.Status = "Active";
                            }
                            else if (ssizes[0] == "Inactive")
                            {
                                dtcListModel.FaultStatus.StatusColor = "#00FF00";
                                dtcListModel.FaultStatus.Status = "Inactive";
                            }
                            if (ssizes[1] == "LampOn")
                            {
                                dtcListModel.FaultStatus.LampStatus = "LampOn";
                                dtcListModel.FaultStatus.LampColor = "#FF0000";
                            }
                            else if (ssizes[1] == "LampOff")
                            {
                                dtcListModel.FaultStatus.LampStatus = "LampOff";
                                dtcListModel.FaultStatus.LampColor = "#00FF00";
                            }
                            if (dataset_list != null && dataset_list.Any())
                            {
                                // The description comes from the first dataset entry whose code
                                // equals the fault code exactly, compared case-sensitively.
                                var datasetModel = dataset_list.FirstOrDefault(x => x.code == dtcListModel.Identifier.FailureName);
                                if (datasetModel != null)
                                {
                                    dtcListModel.Identifier.Discription = datasetModel.description;
                                }
                                else    
                                {
                                    dtcListModel.Identifier.Discription = "Desscription not found";
                                }
                            }
                            else
                            {
                                dtcListModel.Identifier.Discription = "Desscription not found";
                            }
                            dtc_list.Add(dtcListModel);
                            // The offline entry joins status and lamp with a space, for example
                            // "Active LampOn", and always records dtc_record as 0.
                            local_dtc.Add(new DtcListModel { description = dtcListModel.Identifier.Discription, dtc_record = 0, status = dtcListModel.FaultStatus.Status + " " + dtcListModel.FaultStatus.LampStatus, value = dtcListModel.Identifier.FailureName });

                        }

                    }

                }
                // The offline record below holds this ECU's own list, so a reading of another ECU
                // can't change it before it is saved.
                var uploadDtcList = new Model.ServerModels.DtcModel { dtc = local_dtc };
                // The list is assigned on the main thread because its setter raises
                // OnPropertyChanged for bound views; an unknown ECU name publishes nothing but
                // still gets an offline record.
                if (ECU == "EMS")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        EmsFaultList = dtc_list;
                    });
                }
                else if (ECU == "IECU")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IecuFaultList = dtc_list;
                    });
                }
                else if (ECU == "ACM")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AcmFaultList = dtc_list;
                    });
                }
                // session_id links the saved reading to App.SessionId.
                OfflineDtcModel local_dtc_model = new OfflineDtcModel();
                local_dtc_model.session_id = App.SessionId;
                local_dtc_model.mode = uploadDtcList;
                
                List<OfflineDtcModel> model = new List<OfflineDtcModel>();
                // The local file holds a JSON array of readings; each call reads it, appends this
                // reading and writes the whole array back, so each read of the same ECU adds
                // another entry.
                string create_record = await DependencyService.Get<IGdLocalFile>().GetData("LocalDtcRead");
                if (string.IsNullOrEmpty(create_record))
                {
                    model.Add(local_dtc_model);
                    string content = JsonConvert.SerializeObject(model);
                    await DependencyService.Get<IGdLocalFile>().SaveData("LocalDtcRead", content);
                }
                else
                {
                    model = JsonConvert.DeserializeObject<List<OfflineDtcModel>>(create_record);
                    model.Add(local_dtc_model);
                    string content = JsonConvert.SerializeObject(model);
                    await DependencyService.Get<IGdLocalFile>().SaveData("LocalDtcRead", content);

                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                Device.BeginInvokeOnMainThread(async () => await DisplayAlert("Alert", ex.Message, "Ok"));
            }
        }

        /// <summary>
        /// Setting any of these three properties replaces the whole list and raises a change
        /// notification; changes made inside an existing list raise none.
        /// </summary>
        public List<FaultModel> EmsFaultList
        {
            get { return emsFaultList; }
            set
            {
                emsFaultList = value;
                OnPropertyChanged(nameof(EmsFaultList));
            }
        }

        public List<FaultModel> IecuFaultList
        {
            get { return iecuFaultList; }
            set
            {
                iecuFaultList = value;
                OnPropertyChanged(nameof(IecuFaultList));
            }
        }

        public List<FaultModel> AcmFaultList
        {
            get { return acmFaultList; }
            set
            {
                acmFaultList = value;
                OnPropertyChanged(nameof(AcmFaultList));
            }
        }

        #endregion

        private async void BtnAdvanceDiagnostic_Clicked(object sender, EventArgs e)
        {
            // Advance diagnostics open only if the remote host answers on port 80 within 5000 ms;
            // otherwise an offline alert is shown.
            if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
            {
                await Navigation.PushAsync(new AdvanceDiagnosticPage(this.jwtStorage, this.deviceIdReader, this.loginStarter, this.activityScheduler, serviceFactory, vdaProduct, physicalProduct, LoginUser));
            }
            else
            {
                await DisplayAlert("Alert", "Device is in offline mode.", "Ok");
            }
        }

        private async void BtnFault_Clicked(object sender, EventArgs e)
        {
            // Opens the fault list with the job-card session, without the connectivity check used
            // for advance diagnostics.
            await Navigation.PushAsync(new FaultListPage(this.jwtStorage, this.deviceIdReader, this.loginStarter, this.activityScheduler, vdaProduct, physicalProduct, serviceFactory, LoginUser, jobCardSession));
        }

        private async void BtnLiveParameter_Clicked(object sender, EventArgs e)
        {
            // The live-parameter page receives only the scheduler, factory, products, user and
            // job-card session.
            await Navigation.PushAsync(new ParameterListPage(this.activityScheduler, serviceFactory, vdaProduct, physicalProduct, LoginUser, jobCardSession));
        }
    }
}
