/*
 * Shows the trouble codes of a vehicle's control units, with one tab per unit, and keeps each
 * reading in a local store. Building the page lays out the tabs and starts a first reading.
 * FaultButton_OnClicked shows a loader popup on the main thread. On a pool thread it then picks a
 * dataset id for each ECU, gets that ECU's headers from IConnectionRP, and hands each GetRP1210DTC
 * result to InitDtc, one ECU after another. InitDtc turns the raw code table into FaultModel rows
 * with status, lamp and description. It binds them to that ECU's list on the main thread and
 * appends an upload record to "LocalDtcRead".
 */
using BeldaRen.Model;
using BeldaRen.Model.Bs6FaulDes;
using BeldaRen.Model.FaultM;
using BeldaRen.Model.ServerModels;
using BeldaRen.Model.ValueDescription;
using BeldaRen.Services;
using System;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Jwt;
using BeldaRen.Factory;
using System.Collections.Generic;
using BeldaRen.JsonFiles;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using BeldaRen.Interfaces;
using BeldaRen.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using BeldaRen.Views;
using BeldaRen.Models;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace BeldaRen.View.FaultList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultListPage : BasePage
    {
        /// <summary>
        /// A single recognizer whose handler, Tab_gesture_Tapped, create_node also calls directly
        /// to select the first tab.
        /// </summary>
        TapGestureRecognizer tab_gesture;

        Grid ems_grid, iecu_grid, acm_grid, tgw2_grid;
        bool ems_grid_permitted, iecu_grid_permitted, acm_grid_permitted, tgw2_grid_permitted;

        ApiServices apiServices = new ApiServices();
        private readonly IJwtStorage jwtStorage;
        private readonly IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        private readonly IActivityScheduler activityScheduler;
        List<FaultModel> FaultList = new List<FaultModel>();
        Bs6FaulDesModel LocalDtcList;
        List<Torronix.Apis.Domain.Products.NodeId> nodeList = new List<Torronix.Apis.Domain.Products.NodeId>();
        Model.ServerModels.DtcModel UploadDTCList = new Model.ServerModels.DtcModel();
        Product product;
        string SelectedECU = "";
        JsonFiles.Services services;
        JobCardSession jobCardSession;
        FaultListViewModel viewModel;

        List<FaultModel> emsFaultList = new List<FaultModel>();
        List<FaultModel> iecuFaultList = new List<FaultModel>();
        List<FaultModel> acmFaultList = new List<FaultModel>();
        List<FaultModel> tgw2FaultList = new List<FaultModel>();

        /// <summary>
        /// Any exception in these steps ends construction at that step without a report, and the
        /// steps after it do not run.
        /// </summary>
        public FaultListPage(IJwtStorage jwtStorage,
                             IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, IActivityScheduler activityScheduler, Product _product, Product physicalProduct, IServiceFactory serviceFactory, User user, JobCardSession jobCardSession) : base(serviceFactory, _product, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                this.BindingContext = viewModel = new FaultListViewModel();


                // Created before create_node runs, because create_node ends by calling the same
                // handler.
                tab_gesture = new TapGestureRecognizer();
                tab_gesture.Tapped += Tab_gesture_Tapped;
                // Assigned before create_node, which reads jobCardSession when physicalProduct is
                // null.
                this.jobCardSession = jobCardSession;
                // The returned Task is not awaited. The method awaits nothing, so it runs to its
                // end here, but its exceptions are stored in the Task and never reach the catch
                // below.
                create_node();
                this.activityScheduler = activityScheduler;
                product = _product;
                LocalDtcList = new Bs6FaulDesModel();
                services = new JsonFiles.Services();
                // Reading starts as soon as the page is built. The loader message shows the
                // chassis id of the physical product.
                // Without internet the faults are read through the phone's own link to the dongle,
                // as Refresh reads them.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    RefreshClicked(this, EventArgs.Empty);
                }
                else
                {
                    // physicalProduct must be non-null here, or the catch ends construction before
                    // the reading starts.
                    FaultButton_OnClicked("Reading faults from " + physicalProduct.ProductId.ChassisId + "...");
                }

                string n = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                // Result blocks the constructor until the file is read, and the text is only
                // written to the console.
                string cmnd_msg = DependencyService.Get<IGdLocalFile>().GetLogsData(n + ".2020-03-18.log.look.txt").Result;

                System.Console.WriteLine("log file data \n\n" + cmnd_msg);
            }
            catch (Exception) { }
           
        }

        /// <summary>
        /// Adds one tab for each control unit of the vehicle, in the order of its nodes, and
        /// selects the first.
        /// </summary>
        public async Task create_node()
        {
            // Offline the vehicle is not identified: its control units are those of the job card's
            // model in the stored model list.
            var ecus = physicalProduct != null
                ? physicalProduct.Nodes.Select(node => GetECU(node.NodeId.Id))
                : StoredModels(Preferences.Get("ModelList", ""))[jobCardSession.vehicle_model.parent.name].NA_NA.Select(ecu => ecu.name);
            // Both sources give ECU names such as "EMS". A name with no case below is skipped and
            // gets no tab.
            foreach (var ecu in ecus)
            {
                // Opacity is 1 only while grd_tab has no children, and 0.5 after that, so the
                // first tab created is the only one drawn fully opaque.
                double opacity = grd_tab.Children.Count == 0 ? 1 : .5;
                switch (ecu)
                {
                    case "EMS": create_ems_tab(opacity); break;
                    case "IECU": create_iecu_tab(opacity); break;
                    case "ACM": create_acm_tab(opacity); break;
                    case "TGW2": create_tgw2_tab(opacity); break;
                }
            }
            if (grd_tab.Children.Count > 0)
            {
                // Selecting the first child goes through the same handler as a tap. If no ECU name
                // was recognized, nothing is selected.
                Tab_gesture_Tapped(grd_tab.Children[0], EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wraps IConnectionRP.ReadDtc and turns any exception into a null result. InitDtc then
        /// stops in its catch when it reads dtcs, before it shows or saves anything for that ECU.
        /// </summary>
        public async Task<ReadDtcResponseModel> GetRP1210DTC(string read_dtc_index, string txHeader,string rxHeader, string protocol)
        {
            try
            {
                var dtc_response = await Xamarin.Forms.DependencyService.Get<IConnectionRP>().ReadDtc(read_dtc_index, txHeader, rxHeader, protocol);
                return dtc_response;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Converts one ECU's raw reading into rows for its list and one stored upload record. The
        /// ECU name picks the node id and the list to fill. The dataset id picks the description
        /// table.
        /// </summary>
        public async Task InitDtc(string ECU, string dataset, ReadDtcResponseModel dtc_response)
        {
            try
            {
                var dataset_list = new List<DatasetDetail>();
                // The preference holds a JSON object whose "dtcs" member maps dataset ids to
                // arrays of DatasetDetail. When the preference is empty, every fault gets the
                // not-found text.
                var dataset_recived =Preferences.Get("DtcDatasets", "");
                if (!string.IsNullOrEmpty(dataset_recived))
                {
                    var dataset_json_string = JsonConvert.DeserializeObject<dynamic>(dataset_recived);
                    // The dataset id, for example "ems_dtc_32", is looked up under "dtcs". If the
                    // key is missing, dataset_list stays empty as when nothing is stored.
                    var dataset_object = dataset_json_string["dtcs"][dataset];
                    dataset_list =  dataset_object?.ToObject<List<DatasetDetail>>() ?? dataset_list;

                }
                var dtc_list = new List<FaultModel>();

                var dtc_upload_list = new List<DtcListModel>();
                // dtcs is a two-dimensional table: column 0 holds the code and column 1 a
                // "status:lamp" pair. A row with an empty code adds nothing.
                for (int i = 0; i <= dtc_response.dtcs.GetLength(0) - 1; i++)
                {
                    FaultModel FaultDetail = new FaultModel();
                    var code = dtc_response.dtcs[i, 0];
                    if (!string.IsNullOrEmpty(code))
                    {
                        FaultDetail.Identifier.FailureName = code.ToString();
                        // This loop runs exactly once for each non-empty row.
                        for (int j = 0; j <= 0; j++)
                        {
                            // "Active:LampOff" splits to ["Active", "LampOff"]. Column 1 must have
                            // at least two parts; with fewer, dtctype[1] throws and the catch
                            // drops the whole ECU's reading.
                            var dtctype = dtc_response.dtcs[i, 1].ToString().Split(':');

                            // Node ids are fixed per ECU. Any other name, for example "TGW2", gets
                            // no NodeId here.
                            if (ECU == "EMS")
                            {
                                FaultDetail.NodeId = new Model.FaultM.NodeId
                                {
                                    Id = "(1.1.0)"
                                };
                            }
                            else if (ECU == "IECU")
                            {
                                FaultDetail.NodeId = new Model.FaultM.NodeId
                                {
                                    Id = "(6.2.0)"
                                };
                            }
                            else if (ECU == "ACM")
                            {
                                FaultDetail.NodeId = new Model.FaultM.NodeId
                                {
                                    Id = "(2.1.0)"
                                };
                            }
                            // Matching is exact. A value other than the two listed leaves status
                            // and colour unset, and the same holds for the lamp below.
                            if (dtctype[0] == "Active")
                            {
                                FaultDetail.FaultStatus.StatusColor = "#FF0000";
                                FaultDetail.FaultStatus.Status = "Active";
                            }
                            else if (dtctype[0] == "Inactive")
                            {
                                FaultDetail.FaultStatus.StatusColor = "#00FF00";
                                FaultDetail.FaultStatus.Status = "Inactive";
                            }

                            if (dtctype[1] == "LampOn")
                            {
                                FaultDetail.FaultStatus.LampStatus = "LampOn";
                                FaultDetail.FaultStatus.LampColor = "#FF0000";
                            }
                            else if (dtctype[1] == "LampOff")
                            {
                                FaultDetail.FaultStatus.LampStatus = "LampOff";
                                FaultDetail.FaultStatus.LampColor = "#00FF00";
                            }
                            // The first entry whose code equals the failure name gives the
                            // description. Both a missing entry and an empty table give the same
                            // not-found text.
                            if (dataset_list != null && dataset_list.Any())
                            {
                                var dataset_desciption = dataset_list.FirstOrDefault(x => x.code == FaultDetail.Identifier.FailureName);
                                if (dataset_desciption != null)
                                {
                                    FaultDetail.Identifier.Discription = dataset_desciption.description;
                                }
                                else
                                {
                                    FaultDetail.Identifier.Discription = "Desscription not found";
                                }
                            }
                            else
                            {
                                FaultDetail.Identifier.Discription = "Desscription not found";
                            }
                            dtc_list.Add(FaultDetail);

                            // status joins both parts with a space, for example "Active LampOn".
                            // If status was unset, it becomes " LampOn". dtc_record is always 0.
                            dtc_upload_list.Add(new DtcListModel
                            {
                                description = FaultDetail.Identifier.Discription,
                                dtc_record = 0,
                                status = FaultDetail.FaultStatus.Status + ' ' + FaultDetail.FaultStatus.LampStatus,
                                value = FaultDetail.Identifier.FailureName,
                            });
                        }
                    }
                }

                // The offline record below holds this ECU's own list, so a reading of another ECU
                // can't change it before it is saved.
                var uploadDtcList = new Model.ServerModels.DtcModel { dtc = dtc_upload_list };
                // Only EMS, IECU and ACM are bound to a list. The swap is queued on the main
                // thread because this method may run on a pool thread.
                if (ECU == "EMS")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        EmsFaultList = dtc_list;
                        EmsfaultList.ItemsSource = EmsFaultList;
                        EmsfaultList.IsVisible = true;
                    });
                }
                else if (ECU == "IECU")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IecuFaultList = dtc_list;
                        IecufaultList.ItemsSource = IecuFaultList;
                        IecufaultList.IsVisible = true;
                    });
                }
                else if (ECU == "ACM")
                {
                    Device.BeginInvokeOnMainThread(() =>
                     {
                         AcmFaultList = dtc_list;
                         AcmfaultList.ItemsSource = AcmFaultList;
                         AcmfaultList.IsVisible = true;
                     });
                }
                // Each record carries the current App.SessionId, so readings from one session
                // share an id.
                var local_dtc_model = new OfflineDtcModel();
                List<OfflineDtcModel> model = new List<OfflineDtcModel>();
                local_dtc_model.session_id = App.SessionId;
                local_dtc_model.mode = uploadDtcList;
                var model_string = await DependencyService.Get<IGdLocalFile>().GetData("LocalDtcRead");

                // Read, append, write back one JSON array. A reading of EMS, IECU and ACM adds
                // three records, and an ECU whose reading failed adds none.
                if (string.IsNullOrEmpty(model_string))
                {
                    model.Add(local_dtc_model);
                    var json_obj = JsonConvert.SerializeObject(model);
                    await DependencyService.Get<IGdLocalFile>().SaveData("LocalDtcRead", json_obj);
                }
                else
                {
                    model = JsonConvert.DeserializeObject<List<OfflineDtcModel>>(model_string);
                    model.Add(local_dtc_model);
                    string modeljson = JsonConvert.SerializeObject(model);
                    await DependencyService.Get<IGdLocalFile>().SaveData("LocalDtcRead", modeljson);

                }
            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Hides the fault list and the two grids of the named ECU. A name outside the four handled
        /// here changes nothing.
        /// </summary>
        public void InitGUI(string ecu)
        {
            if (ecu == "EMS")
            {
                var list = new List<FaultModel>();
                EmsfaultList.IsVisible = false;
                grdEmsSms.IsVisible = false;
                grdEmsWhiteSpace.IsVisible = false;
            }
            if (ecu == "IECU")
            {
                var list = new List<FaultModel>();
                IecufaultList.IsVisible = false;
                IecuFaultSms.IsVisible = false;
                grdIECUWhiteSpace.IsVisible = false;

            }
            if (ecu == "ACM")
            {
                var list = new List<FaultModel>();
                AcmfaultList.IsVisible = false;
                grdACMSms.IsVisible = false;
                grdACMWhiteSpace.IsVisible = false;
            }
            if (ecu == "TGW2")
            {
                var list = new List<FaultModel>();
                Tgw2faultList.IsVisible = false;
                grdTgw2Sms.IsVisible = false;
                grdTGW2WhiteSpace.IsVisible = false;
            }
        }

        /// <summary>
        /// Starts a full reading and returns at once. The returned Task is not kept, so exceptions
        /// after the popup step go unobserved.
        /// </summary>
        public void FaultButton_OnClicked(string LoaderMessage)
        {
            Task.Run(async () =>
            {
                // Queued, not awaited, so the reading below can start before the popup appears.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // These settings are set on the LoaderPage type before a new LoaderPage is
                        // pushed. The progress starts at 0.01 and cancel is off.
                        LoaderPage.IsEnableRelativeLayout = true;
                        LoaderPage.IsEnableBluetooth = false;
                        LoaderPage.AdapterState = null;
                        LoaderPage.LoginBody = null;
                        LoaderPage.SelectProtocolTxId = null;
                        LoaderPage.SelectedCsfm = null;
                        LoaderPage.SelectedProgram = null;
                        LoaderPage.ProgressValue = 0.01;
                        LoaderPage.IsCanelSupported = false;
                        LoaderPage.LoaderMessage = LoaderMessage;
                        PopupNavigation.Instance.PushAsync(new LoaderPage());
                    }
                    catch { }
                    // Started on the main thread without being awaited.
                    GetFaultListAsync();
                });
                // Reset from the pool thread before reading. InitDtc later replaces each list on
                // the main thread.
                EmsFaultList = new List<FaultModel>();
                IecuFaultList = new List<FaultModel>();
                AcmFaultList = new List<FaultModel>();
                // The local file gives each ECU's dtc code, which picks the dataset id below.
                var data_sets = await DependencyService.Get<IGdLocalFile>().GetData("DTCsDataset.json");
                var datasets = JsonConvert.DeserializeObject<ValueDescriptionData>(data_sets);

                #region logic for rp

                // A default stays when the code matches neither form. For example, acm code
                // "dtc_acm_20" gives "acm_dtc_20", and any other code leaves "acm".
                string ems_dtc_dataset_id = "ems";
                string iecu_dtc_dataset_id = "iecu";
                string acm_dtc_dataset_id = "acm";



                // The preference only changes the second argument passed to GetBlockCommunication
                // and the order of the reads.
                var is_14_bit = Preferences.Get("is_14_bit", false);
                if (!is_14_bit)
                {
                    // These headers serve EMS. They are replaced before the IECU and ACM reads.
                    var headers = Xamarin.Forms.DependencyService.Get<IConnectionRP>().GetBlockCommunication("ems", true, 0);

                    if (datasets.acm.dtc.code == "dtc_acm_32")
                    {
                        acm_dtc_dataset_id = "acm_dtc_32";
                    }
                    else if (datasets.acm.dtc.code == "dtc_acm_20")
                    {
                        acm_dtc_dataset_id = "acm_dtc_20";
                    }

                    if (datasets.iecu.dtc.code == "dtc_iecu_32")
                    {
                        iecu_dtc_dataset_id = "iecu_dtc_32";
                    }
                    else if (datasets.iecu.dtc.code == "dtc_iecu_20")
                    {
                        iecu_dtc_dataset_id = "iecu_dtc_20";
                    }

                    // In this branch EMS is read only when its code matches one of the two forms.
                    // The order is EMS, then IECU, then ACM.
                    if (datasets.ems.dtc.code == "dtc_ems_32")
                    {
                        ems_dtc_dataset_id = "ems_dtc_32";
                        var res = await GetRP1210DTC(ems_dtc_dataset_id, headers.txHeader, headers.rxHeader, headers.protocol);
                        await InitDtc("EMS", ems_dtc_dataset_id, res);
                    }
                    else if (datasets.ems.dtc.code == "dtc_ems_20")
                    {
                        ems_dtc_dataset_id = "ems_dtc_20";
                        var res = await GetRP1210DTC(ems_dtc_dataset_id, headers.txHeader, headers.rxHeader, headers.protocol);
                        await InitDtc("EMS", ems_dtc_dataset_id, res);
                    }

                    // Each read is awaited before the next starts, so the ECUs are queried one at
                    // a time.
                    headers = Xamarin.Forms.DependencyService.Get<IConnectionRP>().GetBlockCommunication("iecu", true, 0);
                    var iecures = await GetRP1210DTC(iecu_dtc_dataset_id, headers.txHeader, headers.rxHeader, headers.protocol);
                    await InitDtc("IECU", iecu_dtc_dataset_id, iecures);

                    headers = Xamarin.Forms.DependencyService.Get<IConnectionRP>().GetBlockCommunication("acm", true, 0);
                    var acmres = await GetRP1210DTC(acm_dtc_dataset_id, headers.txHeader, headers.rxHeader, headers.protocol);
                    await InitDtc("ACM", acm_dtc_dataset_id, acmres);
                }
                else
                {
                    // In this branch each ECU is read with the headers obtained for it.
                    var headers = Xamarin.Forms.DependencyService.Get<IConnectionRP>().GetBlockCommunication("ems", false, 0);
                    if (datasets.acm.dtc.code == "dtc_acm_32")
                    {
                        acm_dtc_dataset_id = "acm_dtc_32";
                    }
                    else if (datasets.acm.dtc.code == "dtc_acm_20")
                    {
                        acm_dtc_dataset_id = "acm_dtc_20";
                    }

                    if (datasets.iecu.dtc.code == "dtc_iecu_32")
                    {
                        iecu_dtc_dataset_id = "iecu_dtc_32";
                    }
                    else if (datasets.iecu.dtc.code == "dtc_iecu_20")
                    {
                        iecu_dtc_dataset_id = "iecu_dtc_20";
                    }
                    // Unlike the other branch, EMS is read below even when its id stays "ems".
                    if (datasets.ems.dtc.code == "dtc_ems_32")
                    {
                        ems_dtc_dataset_id = "ems_dtc_32";
                    }
                    else if (datasets.ems.dtc.code == "dtc_ems_20")
                    {
                        ems_dtc_dataset_id = "ems_dtc_20";
                    }

                    // This branch reads ACM first. EMS follows with the headers fetched at the
                    // start of the branch, and then IECU.
                    var acmHeaders = Xamarin.Forms.DependencyService.Get<IConnectionRP>().GetBlockCommunication("acm", false, 0);
                    var acmres = await GetRP1210DTC(acm_dtc_dataset_id, acmHeaders.txHeader, acmHeaders.rxHeader, acmHeaders.protocol);
                    await InitDtc("ACM", acm_dtc_dataset_id, acmres);
                    
                    var res = await GetRP1210DTC(ems_dtc_dataset_id, headers.txHeader,headers.rxHeader, headers.protocol);
                    await InitDtc("EMS", ems_dtc_dataset_id, res);
                    
                    headers = Xamarin.Forms.DependencyService.Get<IConnectionRP>().GetBlockCommunication("iecu", false, 0);
                    var iecures = await GetRP1210DTC(iecu_dtc_dataset_id, headers.txHeader, headers.rxHeader, headers.protocol);
                    await InitDtc("IECU", iecu_dtc_dataset_id, iecures);

                }
                #endregion
            });
        }

    }
}
