/*
 * Reads diagnostic fault codes from a vehicle's units and builds one tab per unit on the
 * fault-list page, and maps a stored model record into a summary object. BuildUnitTabs does
 * nothing while offline. Otherwise it shows a progress dialog and fills a list of unit names in
 * one of two ways. If a model list is cached in preferences, it walks the current model's
 * sub-models and, for EMS, IECU and ACM, sets a message filter, reads fault codes and passes
 * successful replies to InitDtc. Without the cache it checks physicalProduct for fixed node ids
 * instead. That list then decides which tabs are created and which one starts highlighted.
 * getAllModel is independent of this flow.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using System.Linq;
using BeldaRen.Views;
using Xamarin.Forms;
using BeldaRen.Interfaces;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using Rg.Plugins.Popup.Pages;
using Plugin.Connectivity;
using Acr.UserDialogs;
using Xamarin.Essentials;
using BeldaRen.Model.ServerModels;

namespace BeldaRen.View.FaultList
{
    using Node = Torronix.Apis.Domain.Products.Node;

    public partial class FaultListPage : BasePage
    {
        /// <summary>
        /// Used in this file only as the title of the progress dialog that BuildUnitTabs opens.
        /// </summary>
        private string progressTitle;

        /// <summary>
        /// The lookup is keyed by the VCI serial number, a date-time from networkcall and its VIN
        /// log. A null record is not an error: the caller gets a GdMainModel whose fields keep
        /// their defaults.
        /// </summary>
        public async Task<GdMainModel> getAllModel()
        {
            List<AllModelResult> allModelResInfo = new List<AllModelResult>();
            GdMainModel gdMainInfo = new GdMainModel();
            DataBaseConnect dbServices = new DataBaseConnect();
            AllModelResult resultInfo = await dbServices.GetModelDatabaseValue(AppDeclarations.VCIdeviceSerialNumber, await networkcall.getdatetime(),networkcall.GetVINLog());
            if (resultInfo != null)
            {
                if (Constant.isConnectedWithVCI || Constant.isConnectSkipped)
                {
                    await Task.Delay(200);
                }
                gdMainInfo.vIN = resultInfo.vin;
                // Convert.ToInt32 turns a null into 0 but throws if the value is text that is not
                // a whole number, and nothing here catches it.
                gdMainInfo.customer_id = Convert.ToInt32(resultInfo.customer_id);
                gdMainInfo.vCINumber = resultInfo.vci;
                gdMainInfo.created_timestamp = resultInfo.created_timestamp;
                // vCIName receives the same vci value as vCINumber.
                gdMainInfo.vCIName = resultInfo.vci;
                gdMainInfo.standardModelId = Convert.ToInt32(resultInfo.sta_model_id);
                gdMainInfo.results = resultInfo.sub_models;
            }
            return gdMainInfo;
        }

        /// <summary>
        /// The result depends on shared page state: AppDeclarations.Model selects the cached model,
        /// physicalProduct serves the uncached path, and the four unit views and create_*_tab
        /// methods receive the tabs.
        /// </summary>
        async Task BuildUnitTabs()
        {
            List<string> carlink_connect = new List<string>();
            int countIn = 0;
            double tabOpacity = 0;
            try
            {
                // When offline, the method returns at once with no dialog, no message and no tabs.
                if (CrossConnectivity.Current.IsConnected)
                {
                    // BeginInvokeOnMainThread queues the work without waiting, so the reads below
                    // can start before the dialog appears. HideLoading first closes any loading
                    // dialog still open.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.HideLoading();
                        var config = new ProgressDialogConfig()
                        {
                            AndroidStyle = ProgressDialogStyle.Horizontal,
                            MaskType = MaskType.Black,
                            Title = progressTitle,
                        };
                        UserDialogs.Instance.Progress(config);
                    });
                    ;
                    // A missing key reads as the empty default and sends control to the
                    // physicalProduct path.
                    if (Preferences.Get("ModelList", "") != "")
                    {
                        var value_var = Preferences.Get("ModelList", "");
                        // Malformed JSON throws and ends in the catch below before any tab exists.
                        // A stored JSON null gives a null root, which builds no tabs.
                        AllModelsRoot allmodelinfo = JsonConvert.DeserializeObject<AllModelsRoot>(value_var);

                        if (allmodelinfo != null)
                        {
                            // If no entry matches the model, model_res is null, submodels becomes
                            // null and no tabs are built. A matched entry whose sub_models is null
                            // makes ToList throw, which also lands in the catch.
                            var model_res = allmodelinfo.results.Where(y => y.model_id == AppDeclarations.Model).FirstOrDefault();
                            List<SubModel> submodels = model_res?.sub_models.ToList();


                            if (submodels != null && submodels.Count != 0)
                            {
                                // Units are read once per sub-model that lists them. For example,
                                // if two sub-models both list EMS, InitGUI runs twice and the bus
                                // is read twice, yet only one EMS tab results.
                                for (int i = 0; i < submodels.Count; i++)
                                {
                                    // The list is started fresh before the first sub-model only,
                                    // so the units of every sub-model reach the tab-building loop,
                                    // which gives a unit listed by several sub-models one tab.
                                    if (i == 0)
                                        carlink_connect = new List<string>();
                                    foreach (Ecu ecu in submodels[i].ecus)
                                    {
                                        // EMS, IECU and ACM each follow the same order: register
                                        // the GUI entry and the name, set the filter, wait 500 ms,
                                        // read codes, wait 1000 ms, then hand a successful reply
                                        // to InitDtc. Each ECU costs at least 1.5 seconds.
                                        if (ecu.name == "EMS")
                                        {
                                            InitGUI(ecu.name);
                                            carlink_connect.Add("EMS");
                                            // The filter is set with this unit's transmit and
                                            // receive headers and protocol before the read that
                                            // uses the same values.
                                            await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol.name);
                                            await Task.Delay(500);
                                            ReadDtcResponseModel responseDTC = await GetRP1210DTC(ecu.read_dtc_fn_index.value, ecu.tx_header, ecu.rx_header, ecu.protocol.name);
                                            await Task.Delay(1000);
                                            if (responseDTC != null)
                                            {
                                                // Any other status, including null, drops the reply
                                                // without a message. The unit still gets a tab, just
                                                // without fault entries from this read.
                                                if (!String.IsNullOrEmpty(responseDTC.status) && responseDTC.status == "NO_ERROR")
                                                {
                                                    // An empty datasets list makes index 0 throw, which
                                                    // ends the method in the catch. Because tabs are
                                                    // built only after every read, no tab is created in
                                                    // that case.
                                                    await InitDtc(ecu.name, ecu.datasets[0].code, responseDTC);
                                                }

                                                responseDTC = null;

                                            }
                                        }
                                        if (ecu.name == "IECU")
                                        {
                                            InitGUI(ecu.name);
                                            carlink_connect.Add("IECU");
                                            await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol.name);
                                            await Task.Delay(500);
                                            ReadDtcResponseModel responseDTC = await GetRP1210DTC(ecu.read_dtc_fn_index.value, ecu.tx_header, ecu.rx_header, ecu.protocol.name);
                                            await Task.Delay(1000);
                                            if (responseDTC != null)
                                            {
                                                if (!String.IsNullOrEmpty(responseDTC.status) && responseDTC.status == "NO_ERROR")
                                                {
                                                    await InitDtc(ecu.name, ecu.datasets[0].code, responseDTC);
                                                }

                                                responseDTC = null;

                                            }
                                        }
                                        if (ecu.name == "ACM")
                                        {
                                            InitGUI(ecu.name);
                                            carlink_connect.Add("ACM");
                                            await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol.name);
                                            await Task.Delay(500);
                                            ReadDtcResponseModel responseDTC = await GetRP1210DTC(ecu.read_dtc_fn_index.value, ecu.tx_header, ecu.rx_header, ecu.protocol.name);
                                            await Task.Delay(1000);
                                            if (responseDTC != null)
                                            {
                                                if (!String.IsNullOrEmpty(responseDTC.status) && responseDTC.status == "NO_ERROR")
                                                {
                                                    await InitDtc(ecu.name, ecu.datasets[0].code, responseDTC);
                                                }

                                                responseDTC = null;

                                            }
                                        }
                                        // TGW2 gets a GUI entry and a tab, but no filter is set
                                        // and no fault codes are read.
                                        if (ecu.name == "TGW2")
                                        {
                                            InitGUI(ecu.name);
                                            carlink_connect.Add("TGW2");
                                        }
                                    }
                                    
                                }


                                submodels = null;
                            }
                        }
                        // The progress dialog closes once all reads finish and before any tab is
                        // created.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                        });
                        ;
                    }
                    else
                    {
                        // Each fixed node id stands for one unit name. This path performs no bus
                        // reads, and a null physicalProduct throws into the catch. Names are added
                        // in the fixed order EMS, IECU, ACM, TGW2, so EMS is highlighted whenever
                        // present.
                        Node engineNode = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == "(1.1.0)");
                        Node iecu = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == "(6.2.0)");
                        Node acm = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == "(2.1.0)");
                        Node tgw2 = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == "(12.1.0)");
                        if (engineNode != null)
                            carlink_connect.Add("EMS");

                        if (iecu != null)
                            carlink_connect.Add("IECU");

                        if (acm != null)
                            carlink_connect.Add("ACM");

                        if (tgw2 != null)
                            carlink_connect.Add("TGW2");

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                        });
                        ;
                    }

                    // Distinct keeps each name's first position, so tab order follows first
                    // appearance. For example, the list EMS, IECU, EMS, TGW2 gives tabs EMS at 1.0
                    // with EmsView shown, then IECU and TGW2 at 0.5 with their views unchanged.
                    foreach (var carlink in carlink_connect.Distinct())
                    {
                        countIn++;
                        if (countIn == 1)
                            tabOpacity = 1.0;
                        else
                            tabOpacity = .5;
                        switch (carlink)
                        {

                            case "EMS":
                                // The exact comparison works because tabOpacity is only ever
                                // assigned the literals 1.0 or .5.
                                if (tabOpacity == 1.0)
                                    EmsView.IsVisible = true;
                                create_ems_tab(tabOpacity);
                                break;
                            case "IECU":
                                if (tabOpacity == 1.0)
                                    IecuView.IsVisible = true;
                                create_iecu_tab(tabOpacity);
                                break;
                            case "ACM":
                                if (tabOpacity == 1.0)
                                    AcmView.IsVisible = true;
                                create_acm_tab(tabOpacity);
                                break;
                            case "TGW2":
                                if (tabOpacity == 1.0)
                                    Tgw2View.IsVisible = true;
                                create_tgw2_tab(tabOpacity);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure closes the progress dialog and shows the error to the user. Tabs
                // already built remain.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The progress dialog is closed before the exception's message is shown, on
                    // the main thread because this catch may run off it.
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert(ex.Message);
                });
            }
        }
    }
}
