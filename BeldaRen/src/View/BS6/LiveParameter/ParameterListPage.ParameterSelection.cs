/*
 * Builds a screen for choosing live parameters. GetParaMeterList reads the parameter definitions
 * through services.BS6Parameterlist, turns them into four Code lists (EMS, IECU, ACM, TGW) with
 * nothing ticked, and binds each list to its own list view. The search box and the select-all
 * check box act only on the list whose view is visible. BtnContinue_Clicked copies the ticked
 * items of all four lists into SelectedParameterList, replaces one P1H6B entry with the fixed set
 * from AddP1H6B, and opens SelectedParameterPage with the result. The filter, select-all and
 * continue handlers all read the four lists, so GetParaMeterList has to fill them first.
 */
using BeldaRen.JsonFiles;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using Torronix.Apis.ProductHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    using Node = Torronix.Apis.Domain.Products.Node;
    public partial class ParameterListPage : BasePage
    {
        /// <summary>
        /// Fills the four lists from the parameter definition file and binds them to their list
        /// views. Items are appended to whatever the lists already hold, and the lists must exist
        /// before this runs. While it runs, Working and WorkingStatusText show a busy state.
        /// </summary>
        public void GetParaMeterList()
        {
            try
            {
                // Sets the busy flag before the file read so the status text is visible while the
                // definitions load.
                Working = true;
                WorkingStatusText = "Reading parameters...";

                // The model's four groups (EMS, IECU, ACM, TGW) map one to one onto the four page
                // lists and list views below.
                Model.LiveParameter.LiveParameterModel liveParameterModel = services.BS6Parameterlist("Bs6LivePara.txt");
                // Maps each definition onto a Code. ParametersID becomes code and Description
                // becomes short_name, the fields that search matches on. IsSelected starts false,
                // so nothing is ticked on first show.
                foreach (Model.LiveParameter.ParameterDetailModel item in liveParameterModel.EMS)
                {
                    EMSList.Add(new Code
                    {
                        code = item.ParametersID,
                        short_name = item.Description,
                        unit = item.Unit,
                        ECUType = item.ECUType,
                        IsSelected = false,
                        ModelType = item.ModelType,
                        KeyName = item.KeyName
                    });
                }
                // Same mapping as the EMS loop, for the IECU group.
                foreach (Model.LiveParameter.ParameterDetailModel item in liveParameterModel.IECU)
                {
                    IecuList.Add(new Code
                    {
                        code = item.ParametersID,
                        short_name = item.Description,
                        unit = item.Unit,
                        ECUType = item.ECUType,
                        IsSelected = false,
                        ModelType = item.ModelType,
                        KeyName = item.KeyName
                    });
                }
                // Same mapping again, for the ACM group.
                foreach (Model.LiveParameter.ParameterDetailModel item in liveParameterModel.ACM)
                {
                    ACMList.Add(new Code
                    {
                        code = item.ParametersID,
                        short_name = item.Description,
                        unit = item.Unit,
                        ECUType = item.ECUType,
                        IsSelected = false,
                        ModelType = item.ModelType,
                        KeyName = item.KeyName
                    });
                }

                // The model's TGW group fills TGW2List, which backs the tgw_List view.
                foreach (Model.LiveParameter.ParameterDetailModel item in liveParameterModel.TGW)
                {
                    TGW2List.Add(new Code
                    {
                        code = item.ParametersID,
                        short_name = item.Description,
                        unit = item.Unit,
                        ECUType = item.ECUType,
                        IsSelected = false,
                        ModelType = item.ModelType,
                        KeyName = item.KeyName
                    });
                }

                // Binds each view to its full list. A later search replaces a view's ItemsSource
                // with a filtered sequence, and clearing the search restores these full lists.
                ems_List.ItemsSource = EMSList;
                iecu_List.ItemsSource = IecuList;
                acm_List.ItemsSource = ACMList;
                tgw_List.ItemsSource = TGW2List;


                // Clears the busy flag only after all four views are bound. If any step throws,
                // the catch block clears it instead.
                Working = false;
            }
            catch (Exception ex)
            {
                // Clears the busy state on failure so the page does not stay marked as working.
                // The alert is not awaited, so this method returns before the user dismisses it.
                Working = false;
                DisplayAlert("Alert", ex.Message, "Ok");
            }

        }
        /// <summary>
        /// Goes back one page. PopAsync is not awaited, so the catch only sees exceptions thrown
        /// before the returned task starts.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Holds the copies collected by BtnContinue_Clicked and passed on to
        /// SelectedParameterPage. Copies are appended to it and are not cleared in the continue
        /// handler.
        /// </summary>
        private List<Code> selectedParameterList;
        /// <summary>
        /// The four backing fields hold the full, unfiltered lists. Filtering never changes them;
        /// it only changes what each list view shows.
        /// </summary>
        private List<Code> emsList;
        private List<Code> iecuList;
        private List<Code> aCMList;
        private List<Code> tGW2List;

        /// <summary>
        /// Raises a property change only when the whole list is replaced. Adding or removing items
        /// through Add or Remove raises nothing.
        /// </summary>
        public List<Code> SelectedParameterList
        {
            get { return selectedParameterList; }
            set
            {
                selectedParameterList = value;
                OnPropertyChanged(nameof(SelectedParameterList));
            }
        }
        /// <summary>
        /// Full EMS list bound to ems_List. Search and select-all both read it, and
        /// BtnContinue_Clicked reads it for ticked items.
        /// </summary>
        public List<Code> EMSList
        {
            get { return emsList; }
            set
            {
                emsList = value;
                OnPropertyChanged(nameof(EMSList));
            }
        }
        /// <summary>
        /// Full IECU list bound to iecu_List.
        /// </summary>
        public List<Code> IecuList
        {
            get { return iecuList; }
            set
            {
                iecuList = value;
                OnPropertyChanged(nameof(IecuList));
            }
        }

        /// <summary>
        /// Full ACM list bound to acm_List.
        /// </summary>
        public List<Code> ACMList
        {
            get { return aCMList; }
            set
            {
                aCMList = value;
                OnPropertyChanged(nameof(ACMList));
            }
        }

        /// <summary>
        /// Full TGW list bound to tgw_List. Its name differs from the model group it comes from,
        /// which is TGW.
        /// </summary>
        public List<Code> TGW2List
        {
            get { return tGW2List; }
            set
            {
                tGW2List = value;
                OnPropertyChanged(nameof(TGW2List));
            }
        }

        /// <summary>
        /// Clears the search text and hides the clear icon. When txtSearch_TextChanged handles this
        /// entry's TextChanged event, the empty text also rebinds all four views to their full
        /// lists.
        /// </summary>
        private void CloseClick(object sender, EventArgs e)
        {
            txtSearch.Text = string.Empty;
            imgClose.IsVisible = false;
        }
        /// <summary>
        /// Filters the visible list by the typed text. Only the first visible view in the order
        /// EMS, IECU, ACM, TGW is filtered. The other views keep whatever source they had before.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text restores all four views at once, not just the visible one, so no view
                // is left filtered after clearing.
                if (String.IsNullOrEmpty(txtSearch.Text))
                {
                    imgClose.IsVisible = false;
                    ems_List.ItemsSource = EMSList;
                    iecu_List.ItemsSource = IecuList;
                    acm_List.ItemsSource = ACMList;
                    tgw_List.ItemsSource = TGW2List;

                }
                else
                {
                    // The clear icon is shown whenever there is text to clear.
                    imgClose.IsVisible = true;
                    if (EmsView.IsVisible)
                    {
                        // Match is a case-insensitive substring test on short_name or code. For
                        // example, typing "egr" keeps an item whose short_name contains "EGR" and
                        // also an item whose code contains "egr". The Where result is lazy, so it
                        // is evaluated when the list view enumerates it.
                        ems_List.ItemsSource = EMSList.Where(x => x.short_name.ToLower().Contains(e.NewTextValue.ToLower()) ||
                                                                  x.code.ToLower().Contains(e.NewTextValue.ToLower()));
                    }
                    else if (IecuView.IsVisible)
                    {
                        iecu_List.ItemsSource = IecuList.Where(x => x.short_name.ToLower().Contains(e.NewTextValue.ToLower()) ||
                                                                  x.code.ToLower().Contains(e.NewTextValue.ToLower()));

                    }
                    else if (AcmView.IsVisible)
                    {
                        acm_List.ItemsSource = ACMList.Where(x => x.short_name.ToLower().Contains(e.NewTextValue.ToLower()) ||
                                                                 x.code.ToLower().Contains(e.NewTextValue.ToLower()));
                    }
                    else if (TgwView.IsVisible)
                    {
                        tgw_List.ItemsSource = TGW2List.Where(x => x.short_name.ToLower().Contains(e.NewTextValue.ToLower()) ||
                                                                 x.code.ToLower().Contains(e.NewTextValue.ToLower()));
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        private async void btnStart_Clicked(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
            }
            
        }

        /// <summary>
        /// Starts a parameter monitoring request on a worker thread, so setting it up does not
        /// block the UI. The node lookup uses First, which throws if no node has the given id. That
        /// exception then faults the returned task.
        /// </summary>
        private Task StartRoutine()
        {
            return Task.Run(() =>
            {
                // Picks the node by its id string as it stands.
                var node = physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(1.1.0)"));

                //// Create a new parameter monitoring request with a single request object.
                Parameters = new List<string>();

                // The request asks for the one parameter P1E18 on that node only, every 200 ms.
                var ParameterMonitoring = new ParameterMonitoring(this.activityScheduler, "XW000002", ServiceFactory.Log, new ParameterMonitoringOperation(new Dictionary<Node, List<string>>() { { node, new List<string>() { "P1E18" } } }, 200));


                // Register a callback with observable (the returned value)
                var signal = new System.Threading.ManualResetEvent(false);
                // Every response is recorded here, whatever its type. The ManualResetEvent above
                // and the two locals below are set by the error and completion handlers.
                var listOfResponses = new List<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse>();
                Exception error = null;
                var isCompleted = false;

                // Subscribes before Start is called, so the handlers are in place before any
                // response can arrive. The three lambdas handle, in order, each response, an error
                // and completion.
                ParameterMonitoring.Observable.Subscribe(
                    response =>
                    {
                        // The as-cast yields null for responses of other types. Those skip value
                        // formatting but are still added to listOfResponses.
                        var parameterResponse = response as ParameterMonitoringResponse;
                        if (parameterResponse != null)
                        {
                            // Queues the update onto the UI thread, so Parameters is only changed
                            // there and never from the monitoring callback's thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Each monitored value becomes one string, the parameter code,
                                // then " - ", then the value as formatted by
                                // ParameterItem.ValueToString.
                                Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));
                                foreach (var item in Parameters)
                                {

                                }
                            }); ;
                        }

                        // Runs on the callback's own thread, outside the UI-thread block above.
                        listOfResponses.Add(response);
                    },
                    x =>
                    {
                        // Error path: the event is set, and the exception is kept in error.
                        signal.Set();
                        error = x;
                    },
                    () =>
                    {
                        // Completion path: the event is set, and isCompleted is marked true.
                        signal.Set();
                        isCompleted = true;
                    });

                // Starts the monitoring after the subscription is set up.
                ParameterMonitoring.Start();
            });
        }
       
        /// <summary>
        /// Gathers every ticked item from the four full lists, not the filtered views. This means
        /// items hidden by the current search still count if they were ticked.
        /// </summary>
        private async void BtnContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                // These Where calls are lazy. The IsSelected test runs when each loop below
                // enumerates them.
                var emsSeleted = EMSList.Where(x => x.IsSelected);
                var iecuSelected = IecuList.Where(x => x.IsSelected);
                var acmSelected = ACMList.Where(x => x.IsSelected);
                var tgwSelected = TGW2List.Where(x => x.IsSelected);

                if (emsSeleted != null)
                {
                    // Adds a new Code for each ticked EMS item, copying its fields one by one.
                    // Later ticking on this page then leaves the collected entries unchanged.
                    foreach (var item in emsSeleted)
                    {
                        SelectedParameterList.Add(new Code()
                        {
                            short_name = item.short_name,
                            ECUType = item.ECUType,
                            code = item.code,
                            IsSelected = item.IsSelected,
                            unit = item.unit,
                            KeyName = item.KeyName,
                            bitcoded = item.bitcoded,
                            byte_position = item.byte_position,
                            end_bit_position = item.end_bit_position,
                            id = item.id,
                            IsOBD = item.IsOBD,
                            length = item.length,
                            long_name = item.long_name,
                            max = item.max,
                            messages = item.messages,
                            message_type = item.message_type,
                            min = item.min,
                            ModelType = item.ModelType,
                            NodeType = item.NodeType,
                            offset = item.offset,
                            read = item.read,
                            reset = item.reset,
                            reset_value = item.reset_value,
                            resolution = item.resolution,
                            start_bit_position = item.start_bit_position,
                            Sublist = item.Sublist,
                            total_len = item.total_len,
                            Values = item.Values,
                            write = item.write,
                            write_pid = item.write_pid
                        });
                    }
                }
                if (iecuSelected != null)
                {
                    // Adds the IECU copies after the EMS ones. This keeps the order EMS, IECU,
                    // ACM, TGW in the list passed on.
                    foreach (var item in iecuSelected)
                    {
                        SelectedParameterList.Add(new Code()
                        {
                            short_name = item.short_name,
                            ECUType = item.ECUType,
                            code = item.code,
                            IsSelected = item.IsSelected,
                            unit = item.unit,
                            KeyName = item.KeyName,
                            bitcoded = item.bitcoded,
                            byte_position = item.byte_position,
                            end_bit_position = item.end_bit_position,
                            id = item.id,
                            IsOBD = item.IsOBD,
                            length = item.length,
                            long_name = item.long_name,
                            max = item.max,
                            messages = item.messages,
                            message_type = item.message_type,
                            min = item.min,
                            ModelType = item.ModelType,
                            NodeType = item.NodeType,
                            offset = item.offset,
                            read = item.read,
                            reset = item.reset,
                            reset_value = item.reset_value,
                            resolution = item.resolution,
                            start_bit_position = item.start_bit_position,
                            Sublist = item.Sublist,
                            total_len = item.total_len,
                            Values = item.Values,
                            write = item.write,
                            write_pid = item.write_pid
                        });
                    }
                }
                if (acmSelected != null)
                {
                    // Adds the ACM copies, using the same field-by-field copy.
                    foreach (var item in acmSelected)
                    {
                        SelectedParameterList.Add(new Code()
                        {
                            short_name = item.short_name,
                            ECUType = item.ECUType,
                            code = item.code,
                            IsSelected = item.IsSelected,
                            unit = item.unit,
                            KeyName = item.KeyName,
                            bitcoded = item.bitcoded,
                            byte_position = item.byte_position,
                            end_bit_position = item.end_bit_position,
                            id = item.id,
                            IsOBD = item.IsOBD,
                            length = item.length,
                            long_name = item.long_name,
                            max = item.max,
                            messages = item.messages,
                            message_type = item.message_type,
                            min = item.min,
                            ModelType = item.ModelType,
                            NodeType = item.NodeType,
                            offset = item.offset,
                            read = item.read,
                            reset = item.reset,
                            reset_value = item.reset_value,
                            resolution = item.resolution,
                            start_bit_position = item.start_bit_position,
                            Sublist = item.Sublist,
                            total_len = item.total_len,
                            Values = item.Values,
                            write = item.write,
                            write_pid = item.write_pid
                        });
                    }
                }
                if (tgwSelected != null)
                {
                    // Adds the TGW copies last.
                    foreach (var item in tgwSelected)
                    {
                        SelectedParameterList.Add(new Code()
                        {
                            short_name = item.short_name,
                            ECUType = item.ECUType,
                            code = item.code,
                            IsSelected = item.IsSelected,
                            unit = item.unit,
                            KeyName = item.KeyName,
                            bitcoded = item.bitcoded,
                            byte_position = item.byte_position,
                            end_bit_position = item.end_bit_position,
                            id = item.id,
                            IsOBD = item.IsOBD,
                            length = item.length,
                            long_name = item.long_name,
                            max = item.max,
                            messages = item.messages,
                            message_type = item.message_type,
                            min = item.min,
                            ModelType = item.ModelType,
                            NodeType = item.NodeType,
                            offset = item.offset,
                            read = item.read,
                            reset = item.reset,
                            reset_value = item.reset_value,
                            resolution = item.resolution,
                            start_bit_position = item.start_bit_position,
                            Sublist = item.Sublist,
                            total_len = item.total_len,
                            Values = item.Values,
                            write = item.write,
                            write_pid = item.write_pid
                        });
                    }
                }
                // With nothing ticked in any list, the user is told to pick a parameter and
                // navigation does not happen.
                if (SelectedParameterList.Count < 1)
                {
                    await DisplayAlert("Alert", "Please Selected a parameter", "Ok");
                    return;
                }

                // Finds the first entry whose code is exactly P1H6B. That comparison is ordinal
                // and case-sensitive, unlike the search filter.
                var parameter = SelectedParameterList.FirstOrDefault(x => x.code == "P1H6B");

                if (parameter != null)
                {
                    // Swaps that single entry for the fixed set of P1H6B entries from AddP1H6B.
                    // The new entries are appended at the end, not at the removed entry's place.
                    SelectedParameterList.Remove(parameter);
                    await AddP1H6B();
                }

                // Passes the collected list itself, along with the scheduler, service factory,
                // products, user and ecu_list this page holds.
                await Navigation.PushAsync(new SelectedParameterPage(this.activityScheduler,ServiceFactory, vdaProduct, physicalProduct, SelectedParameterList, User,ecu_list));

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Select-all check box: sets IsSelected on every item of the visible list to the box's
        /// value, including items hidden by the current search.
        /// </summary>
        private void Selection_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (EmsView.IsVisible)
                {
                    foreach (var item in EMSList)
                    {
                        item.IsSelected = e.Value;
                    }
                    // Setting ItemsSource to the same list again would not count as a change.
                    // Clearing it first makes the view rebuild its rows with the new tick states.
                    ems_List.ItemsSource = null;
                    ems_List.ItemsSource = EMSList;
                }
                else if (IecuView.IsVisible)
                {
                    foreach (var item in IecuList)
                    {
                        item.IsSelected = e.Value;
                    }
                    // Same rebind for the IECU view.
                    iecu_List.ItemsSource = null;
                    iecu_List.ItemsSource = IecuList;

                }
                else if (AcmView.IsVisible)
                {
                    foreach (var item in ACMList)
                    {
                        item.IsSelected = e.Value;
                    }
                    // Same rebind for the ACM view.
                    acm_List.ItemsSource = null;
                    acm_List.ItemsSource = ACMList;
                }
                else if (TgwView.IsVisible)
                {
                    foreach (var item in TGW2List)
                    {
                        item.IsSelected = e.Value;
                    }
                    // Same rebind for the TGW view.
                    tgw_List.ItemsSource = null;
                    tgw_List.ItemsSource = TGW2List;
                }
                // The rebind above put the full list back in the view. Running the search handler
                // with the current text filters it again, so the user keeps seeing only matching
                // rows.
                if (!String.IsNullOrEmpty(txtSearch.Text))
                {
                    txtSearch_TextChanged(txtSearch, new TextChangedEventArgs(txtSearch.Text, txtSearch.Text));
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Opens AddParameterPage with this page's scheduler, service factory, products and user.
        /// The catch only reports failures thrown before PushAsync returns its task.
        /// </summary>
        private void AddParameterClicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushAsync(new AddParameterPage(activityScheduler, ServiceFactory, vdaProduct, physicalProduct, User));

            }
            catch (Exception ex)
            {
                DisplayAlert("Alert", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Goes back one page, like BackClicked, but without any exception handling.
        /// </summary>
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Appends 18 fixed entries that all share code P1H6B and ECUType EMS. They are told apart
        /// only by KeyName and short_name, and each is added already ticked. The method contains no
        /// await, so it finishes before its task is returned.
        /// </summary>
        public async Task AddP1H6B()
        {
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_BOOST_PRESSURE_MONITOR_Numerator, BPCOMP", unit = "", ECUType = "EMS", KeyName = "BPCOMP", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_BOOST_PRESSURE_MONITOR_Denominator, BPCOND", unit = "", ECUType = "EMS", KeyName = "BPCOND", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_EGR_AND_OR_VVT_MONITOR_COMP_Numerator, EGRCOMP", unit = "", ECUType = "EMS", KeyName = "EGRCOMP", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_EGR_AND_OR_VVT_MONITOR_COMP_Denominator, EGRCOND", unit = "", ECUType = "EMS", KeyName = "EGRCOND", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_EXHAUST_GAS_SENSOR_MONITOR_Numerator, EGSCOMP", unit = "", ECUType = "EMS", KeyName = "EGSCOMP", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_EXHAUST_GAS_SENSOR_MONITOR_Denominator, EGSCOND", unit = "", ECUType = "EMS", KeyName = "EGSCOND", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "Fuel Monitor Completion Condition Counts, FUELCOMP", unit = "", ECUType = "EMS", KeyName = "FUELCOMP", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "Fuel Monitor Conditions Encountered Counts, FUELCOND", unit = "", ECUType = "EMS", KeyName = "FUELCOND", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_NMHC_CATALYST_MONITOR_Numerator, HCCATCOMP", unit = "", ECUType = "EMS", KeyName = "HCCATCOMP", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_NMHC_CATALYST_MONITOR_Denominator, HCCATCOND", unit = "", ECUType = "EMS", KeyName = "HCCATCOND", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IgnitionCycleCounter, IGNCNTR", unit = "", ECUType = "EMS", KeyName = "IGNCNTR", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_NO_MONITOR_Numerator, NADSCOMP", unit = "", ECUType = "EMS", KeyName = "NADSCOMP", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_NOX_CATALYST_MONITOR_Numerator, NCATCOMP", unit = "", ECUType = "EMS", KeyName = "NCATCOMP", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_NOX_CATALYST_MONITOR_Denominator, NCATCOND", unit = "", ECUType = "EMS", KeyName = "NCATCOND", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "OBD Monitoring Conditions Encountered Counts, OBDCOND", unit = "", ECUType = "EMS", KeyName = "OBDCOND", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_PM_FILTER_MONITOR_Numerator, PMCOMP", unit = "", ECUType = "EMS", KeyName = "PMCOMP", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_PM_FILTER_MONITOR_Denominator, PMCOND", unit = "", ECUType = "EMS", KeyName = "PMCOND", IsSelected = true });
            SelectedParameterList.Add(new Code() { code = "P1H6B", short_name = "IUMPR_NO_MONITOR_Denominator, NADSCOND", unit = "", ECUType = "EMS", KeyName = "NADSCOND", IsSelected = true });
        }
    }
}
