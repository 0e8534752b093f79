/*
 * Reads and clears diagnostic trouble codes for the control units of the current job card's
 * vehicle model over an RP1210 connection, and builds the tab strip that chooses which unit's view
 * is shown. RefreshRP1210 and ClearRP1210 both look up the model's units in the "ModelList"
 * preference, decoded by StoredModels. For each unit they set the adapter's message filter,
 * request codes and pass a successful read to InitDtc. Clearing acts only on tabs at full opacity,
 * which Tab_gesture_Tapped gives to the tapped tab while it dims the others, and each run appends
 * a pass or fail record to the "LocalDtcClear" data. ReadFaultsFromVehicle is a separate path that
 * collects faults from a FaultReader on a worker thread and blocks until the reader finishes.
 */
using BeldaRen.Interfaces;
using BeldaRen.Model.ServerModels;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Xamarin.Forms;

namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BasePage
    {
        /// <summary>
        /// Reads codes from every EMS, IECU and ACM unit of the stored model, in the order the
        /// units appear in the list, and ignores units with any other name. If the preference is
        /// empty or the model name is not a key, nothing is sent.
        /// </summary>
        public async Task RefreshRP1210()
        {
            // Starts as an empty dictionary rather than null, so an empty preference leads to a
            // failed lookup below and not to a null dereference.
            Dictionary<string, ModelListModel> models = new Dictionary<string, ModelListModel>();
            var modelList = Xamarin.Essentials.Preferences.Get("ModelList", "");
            if (!string.IsNullOrEmpty(modelList))
            {
                models = StoredModels(modelList);
            }
            if (models != null)
            {
                // On a dictionary, FirstOrDefault returns a default KeyValuePair when no key
                // matches, so a missing model shows up as a null Value, which the next check
                // catches.
                var storedModel = models.FirstOrDefault(x => x.Key == jobCardSession.vehicle_model.parent.name);
                if (storedModel.Value != null && storedModel.Value.NA_NA != null && storedModel.Value.NA_NA.Any())
                {
                    foreach (var ecu in storedModel.Value.NA_NA)
                    {
                        // The three branches are identical apart from the name they test, so a
                        // unit is handled at most once per loop pass.
                        if (ecu.name == "EMS")
                        {
                            InitGUI(ecu.name);
                            // The filter is set on the adapter before each request so the reply is
                            // read on this unit's headers and protocol. The fixed pauses add 1.5 s
                            // per unit; with all three units present that is at least 4.5 s on top
                            // of the reads themselves.
                            await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol);
                            await Task.Delay(500);
                            var dtcs = await GetRP1210DTC(ecu.read_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                            await Task.Delay(1000);
                            // Only a result whose status is exactly "NO_ERROR" is decoded. A null
                            // result or any other status is skipped without telling the user.
                            if (dtcs != null && !string.IsNullOrEmpty(dtcs.status) && dtcs.status == "NO_ERROR")
                            {
                                // Only the first dataset code of the unit is used to decode its
                                // codes.
                                await InitDtc(ecu.name, ecu.dtc_datasets[0], dtcs);
                            }
                        }
                        if (ecu.name == "IECU")
                        {
                            InitGUI(ecu.name);
                            await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol);
                            await Task.Delay(500);
                            var dtcs = await GetRP1210DTC(ecu.read_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                            await Task.Delay(1000);
                            if (dtcs != null && !string.IsNullOrEmpty(dtcs.status) && dtcs.status == "NO_ERROR")
                            {
                                await InitDtc(ecu.name, ecu.dtc_datasets[0], dtcs);
                            }
                        }
                        if (ecu.name == "ACM")
                        {
                            InitGUI(ecu.name);
                            await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol);
                            await Task.Delay(500);
                            var dtcs = await GetRP1210DTC(ecu.read_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                            await Task.Delay(1000);
                            if (dtcs != null && !string.IsNullOrEmpty(dtcs.status) && dtcs.status == "NO_ERROR")
                            {
                                await InitDtc(ecu.name, ecu.dtc_datasets[0], dtcs);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears codes only for the tabs at full opacity, looking each one up by its label text.
        /// It then re-reads that unit so the view shows what is left. After the tab loop it always
        /// saves one record, whether or not any tab was cleared, once the model lookup succeeds.
        /// </summary>
        public async Task ClearRP1210()
        {
            Dictionary<string, ModelListModel> models = new Dictionary<string, ModelListModel>();
            var modelList = Xamarin.Essentials.Preferences.Get("ModelList", "");
            if (!string.IsNullOrEmpty(modelList))
            {
                models = StoredModels(modelList);
            }
            if (models != null)
            {
                var storedModel = models.FirstOrDefault(x => x.Key == jobCardSession.vehicle_model.parent.name);
                if (storedModel.Value != null && storedModel.Value.NA_NA != null && storedModel.Value.NA_NA.Any())
                {
                    // Stays "pass" unless a clear call comes back empty or with anything other
                    // than "NOERROR". If no tab is at full opacity, or a later re-read fails, the
                    // record is still saved as "pass".
                    string status = "pass";
                    // Walks the tab strip built by the create_*_tab methods; each child is a Grid
                    // whose first child is its label.
                    foreach (Grid view in grd_tab.Children)
                    {
                        // An opacity of exactly 1 marks the selected tab: Tab_gesture_Tapped sets
                        // it on the tapped tab and 0.5 on the others. A tab created with opacity 1
                        // counts as selected until the first tap.
                        if (view.Opacity == 1)
                        {
                            // The label text must equal the unit name in the stored model, because
                            // the branches below match on it and then look the unit up by that
                            // same name.
                            var Children = view.Children.FirstOrDefault();
                            var pic = (Label)Children;
                            if (pic.Text == "EMS")
                            {
                                InitGUI(pic.Text);
                                var ecu = storedModel.Value.NA_NA.FirstOrDefault(x=>x.name=="EMS");
                                await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol);
                                await Task.Delay(500);
                                // Sends the unit's clear function index with the same headers and
                                // protocol. Note that success here is "NOERROR" with no
                                // underscore, while the read below reports "NO_ERROR".
                                string clear_dtcs = await DependencyService.Get<IConnectionRP>().ClearDtc(ecu.clear_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                                await Task.Delay(100);
                                // An empty or null reply is treated the same as an error reply and
                                // marks the run as failed.
                                if (!string.IsNullOrEmpty(clear_dtcs))
                                {
                                    if (clear_dtcs == "NOERROR")
                                    {
                                        // The re-read after a successful clear shows any codes
                                        // still active. It does not change the pass or fail
                                        // status.
                                        var dtcs = await GetRP1210DTC(ecu.read_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                                        await Task.Delay(1000);
                                        if (dtcs != null && !string.IsNullOrEmpty(dtcs.status) && dtcs.status == "NO_ERROR")
                                        {
                                            await InitDtc(ecu.name, ecu.dtc_datasets[0], dtcs);
                                        }
                                    }
                                    else
                                    {
                                        status = "fail";
                                    }
                                }
                                else
                                {
                                    status = "fail";
                                }
                            }
                            // Same sequence as the EMS branch, for the IECU tab.
                            if (pic.Text == "IECU")
                            {
                                InitGUI(pic.Text);
                                var ecu = storedModel.Value.NA_NA.FirstOrDefault(x=>x.name=="IECU");
                                await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol);
                                await Task.Delay(500);
                                string clear_dtcs = await DependencyService.Get<IConnectionRP>().ClearDtc(ecu.clear_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                                await Task.Delay(100);
                                if (!string.IsNullOrEmpty(clear_dtcs))
                                {
                                    if (clear_dtcs == "NOERROR")
                                    {
                                        var dtcs = await GetRP1210DTC(ecu.read_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                                        await Task.Delay(1000);
                                        if (dtcs != null && !string.IsNullOrEmpty(dtcs.status) && dtcs.status == "NO_ERROR")
                                        {
                                            await InitDtc(ecu.name, ecu.dtc_datasets[0], dtcs);
                                        }
                                    }
                                    else
                                    {
                                        status = "fail";
                                    }
                                }
                                else
                                {
                                    status = "fail";
                                }
                            }
                            // Same sequence as the EMS branch, for the ACM tab.
                            if (pic.Text == "ACM")
                            {
                                InitGUI(pic.Text);
                                var ecu = storedModel.Value.NA_NA.FirstOrDefault(x=>x.name=="ACM");
                                await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol);
                                await Task.Delay(500);
                                string clear_dtcs = await DependencyService.Get<IConnectionRP>().ClearDtc(ecu.clear_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                                await Task.Delay(100);
                                if (!string.IsNullOrEmpty(clear_dtcs))
                                {
                                    if (clear_dtcs == "NOERROR")
                                    {
                                        var dtcs = await GetRP1210DTC(ecu.read_dtc_fn_index, ecu.tx_header, ecu.rx_header, ecu.protocol);
                                        await Task.Delay(1000);
                                        if (dtcs != null && !string.IsNullOrEmpty(dtcs.status) && dtcs.status == "NO_ERROR")
                                        {
                                            await InitDtc(ecu.name, ecu.dtc_datasets[0], dtcs);
                                        }
                                    }
                                    else
                                    {
                                        status = "fail";
                                    }
                                }
                                else
                                {
                                    status = "fail";
                                }
                            }
                        }
                    }
                    // One record per run links the status to the current App.SessionId. For
                    // example, if EMS clears but IECU returns an error, a single "fail" record is
                    // written for the session.
                    var clearDtc = new ClearDtc() { session = App.SessionId, status = status };
                    List<ClearDtc> model = new List<ClearDtc>();
                    // "LocalDtcClear" holds a JSON array of records. It is read, extended by one
                    // entry and written back in full, so earlier runs are kept.
                    var localDtcClear = await DependencyService.Get<IGdLocalFile>().GetData("LocalDtcClear");
                    if (string.IsNullOrEmpty(localDtcClear))
                    {
                        model.Add(clearDtc);
                        string content = JsonConvert.SerializeObject(model);
                        await DependencyService.Get<IGdLocalFile>().SaveData("LocalDtcClear", content);
                    }
                    else
                    {
                        // Any existing content has to deserialize as a list of ClearDtc, because
                        // the new record is appended to that list.
                        model = JsonConvert.DeserializeObject<List<ClearDtc>>(localDtcClear);
                        model.Add(clearDtc);
                        string content = JsonConvert.SerializeObject(model);
                        await DependencyService.Get<IGdLocalFile>().SaveData("LocalDtcClear", content);
                    }
                }
            }
        }

        /// <summary>
        /// The stored model list (models/get-models/, under "results") keyed by model name, each
        /// model with the control units of its first sub-model, as the offline reads take them.
        /// </summary>
        private Dictionary<string, ModelListModel> StoredModels(string modelList)
        {
            // ToDictionary keys on the model name, so two models with the same name make this
            // throw. A model with no sub-models gets a null NA_NA, which the callers' null check
            // skips.
            return JsonConvert.DeserializeObject<AllModelsRoot>(modelList).results.ToDictionary(model => model.name, model => new ModelListModel
            {
                NA_NA = model.sub_models.FirstOrDefault()?.ecus.Select(ecu => new NaClass
                {
                    name = ecu.name,
                    tx_header = ecu.tx_header,
                    rx_header = ecu.rx_header,
                    protocol = ecu.protocol?.name,
                    read_dtc_fn_index = ecu.read_dtc_fn_index?.value,
                    clear_dtc_fn_index = ecu.clear_dtc_fn_index?.value,
                    dtc_datasets = ecu.datasets?.Select(dataset => dataset.code).ToList()
                }).ToList()
            });
        }

        /// <summary>
        /// Runs the reader on a pool thread and blocks that thread until the reader completes,
        /// fails or times out. It returns the faults gathered by then.
        /// </summary>
        private Task<List<Fault>> ReadFaultsFromVehicle()
        {
            return Task.Run(() =>
            {
                var faults = new List<Fault>();
                // The filter flags combine so readiness, hidden and history results are all
                // included in what the reader reports.
                var reader = new FaultReader(activityScheduler, ServiceFactory.Log, null, true, Torronix.Apis.ProductCommunication.Adapter.Common.FaultReaderFilter.IncludeReadiness | Torronix.Apis.ProductCommunication.Adapter.Common.FaultReaderFilter.IncludeHidden | FaultReaderFilter.IncludeHistory);
                var autoReset = new AutoResetEvent(false);
                Exception exception = null;

                // The subscription is made before ExecuteAsync, so no response can arrive before a
                // handler is attached. The AutoResetEvent also stays signalled if completion
                // happens before WaitOne is reached.
                var subscription = reader.Observable.Subscribe(
                    (Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse x) =>
                    {
                        // Only responses of type FaultReaderResponseBase carry fault results; all
                        // other responses are ignored.
                        var faultReaderResponse = x as FaultReaderResponseBase;
                        if (faultReaderResponse != null)
                        {
                            // The lock guards the list against the callback thread adding entries
                            // while the worker thread copies it at the end.
                            lock (faults)
                            {
                                faults.AddRange(faultReaderResponse.FaultResults);
                            }
                        }
                    },
                    (Exception x) =>
                    {
                        // The error is kept and rethrown on the worker thread, so it surfaces
                        // through the returned task.
                        exception = x;
                        autoReset.Set();
                    },
                    () => autoReset.Set()
                );
                reader.ExecuteAsync();

                // The wait is limited to 200000 ms, which is 200 s. On timeout no exception is
                // raised, and the faults received so far are returned.
                autoReset.WaitOne(200000);
                // Disposing the subscription stops further callbacks before the event is disposed,
                // so a late completion cannot signal a disposed handle.
                subscription.Dispose();
                autoReset.Dispose();

                if (exception != null)
                {
                    throw exception;
                }
                lock (faults)
                {
                    // A copy is returned so the caller's list is separate from the one the
                    // callbacks filled.
                    return new List<Fault>(faults);
                }
            });
        }

        /// <summary>
        /// Shared tap handler for every tab. It dims all tabs and hides all views, then raises and
        /// shows only the tapped one, which leaves exactly one tab at opacity 1 for ClearRP1210 to
        /// act on.
        /// </summary>
        private void Tab_gesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                var itemSender = sender as Grid;
                if (itemSender == null)
                {
                    return;
                }
                // The permitted flags are set only by the create_*_tab methods, so only grids that
                // were actually built are touched here.
                if (ems_grid_permitted)
                {
                    ems_grid.Opacity = 0.5;
                }
                if (iecu_grid_permitted)
                {
                    iecu_grid.Opacity = 0.5;
                }
                if (acm_grid_permitted)
                {
                    acm_grid.Opacity = 0.5;
                }
                if (tgw2_grid_permitted)
                {
                    tgw2_grid.Opacity = 0.5;
                }
                EmsView.IsVisible = false;
                IecuView.IsVisible = false;
                AcmView.IsVisible = false;
                Tgw2View.IsVisible = false;
                // ClassId is set when each tab is created. An unknown ClassId leaves every tab
                // dimmed and every view hidden, and SelectedECU unchanged.
                switch (itemSender.ClassId)
                {
                    case "EMS":
                        ems_grid.Opacity = 1;
                        EmsView.IsVisible = true;
                        // Each unit has its own fixed bracketed string, assigned to SelectedECU.
                        SelectedECU = "(1.1.0)";
                        break;
                    case "IECU":
                        iecu_grid.Opacity = 1;
                        IecuView.IsVisible = true;
                        SelectedECU = "(6.2.0)";
                        break;
                    case "ACM":
                        acm_grid.Opacity = 1;
                        AcmView.IsVisible = true;
                        SelectedECU = "(2.1.0)";
                        break;
                    case "TGW2":
                        tgw2_grid.Opacity = 1;
                        Tgw2View.IsVisible = true;
                        SelectedECU = "(12.1.0)";
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends the EMS tab as a new equal-width column at the right end of the strip, so tabs
        /// appear in the order these methods are called. For example, calling EMS and then ACM puts
        /// them in columns 0 and 1.
        /// </summary>
        public void create_ems_tab(double opacity)
        {
            try
            {
                // A star-sized column of weight 1 gives every tab the same share of the strip's
                // width.
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                Label lbl_ems = new Label { Text = "EMS", TextColor = Color.FromHex("#FFF") };
                lbl_ems.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyleHC"];
                // ClassId "EMS" is the value Tab_gesture_Tapped switches on. The label text "EMS"
                // is what ClearRP1210 matches against the stored unit name.
                ems_grid = new Grid { BackgroundColor = Color.FromHex("#EE3A43"), Opacity = opacity, ClassId = "EMS" };
                ems_grid.Children.Add(lbl_ems);
                // The column just added is the last one, so its index is the count minus one.
                int gridCol = grd_tab.ColumnDefinitions.Count - 1;
                grd_tab.Children.Add(ems_grid, gridCol, 0);

                // All tabs share the one tab_gesture recognizer, and Tab_gesture_Tapped tells them
                // apart by the sender's ClassId.
                ems_grid.GestureRecognizers.Add(tab_gesture);
                // Set last, so if any earlier step throws, the tab is never marked permitted and
                // the tap handler leaves it alone. The column added at the start stays in place in
                // that case.
                ems_grid_permitted = true;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds the IECU tab the same way as the EMS tab: a new last column, ClassId and label
        /// text "IECU", the shared gesture, and the permitted flag set last.
        /// </summary>
        public void create_iecu_tab(double opacity)
        {
            try
            {
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                Label lbl_ems = new Label { Text = "IECU", TextColor = Color.FromHex("#FFF") };
                lbl_ems.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyleHC"];
                iecu_grid = new Grid { BackgroundColor = Color.FromHex("#EE3A43"), Opacity = opacity, ClassId = "IECU" };
                iecu_grid.Children.Add(lbl_ems);
                int gridCol = grd_tab.ColumnDefinitions.Count - 1;
                grd_tab.Children.Add(iecu_grid, gridCol, 0);

                iecu_grid.GestureRecognizers.Add(tab_gesture);
                iecu_grid_permitted = true;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds the ACM tab the same way as the EMS tab: a new last column, ClassId and label
        /// text "ACM", the shared gesture, and the permitted flag set last.
        /// </summary>
        public void create_acm_tab(double opacity)
        {
            try
            {
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                Label lbl_ems = new Label { Text = "ACM", TextColor = Color.FromHex("#FFF") };
                lbl_ems.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyleHC"];
                acm_grid = new Grid { BackgroundColor = Color.FromHex("#EE3A43"), Opacity = opacity, ClassId = "ACM" };
                acm_grid.Children.Add(lbl_ems);
                int gridCol = grd_tab.ColumnDefinitions.Count - 1;
                grd_tab.Children.Add(acm_grid, gridCol, 0);

                acm_grid.GestureRecognizers.Add(tab_gesture);
                acm_grid_permitted = true;
            }
            catch (Exception ex)
            {

            }
        }
    }
}
