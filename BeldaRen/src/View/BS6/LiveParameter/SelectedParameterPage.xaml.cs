/*
 * Shows live values for a chosen set of vehicle parameters and refreshes them. The constructor
 * sets up the row templates and the view model, then picks a path by network state. With internet,
 * StartLiveParameter groups the codes by ECU type into Para and hands over to StartRoutine.
 * Without it, StartLiveParameterRP1210 reads each group through the IConnectionRP service via
 * ReadPidValues and writes the results into the selected Code objects. btnPlay_Clicked switches
 * between Play and Stop and repeats the offline read in a loop guarded by IsPlay and
 * IsPlayLoopRunning, while Working and WorkingStatusText carry the busy state shown during a read.
 */
#region NameSpace

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.Models;
using BeldaRen.Services;
using BeldaRen.Views;
using BeldaRen.ViewModels;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using static BeldaRen.ViewModels.SelectedParameterViewModel;
using System.Collections.ObjectModel;

#endregion NameSpace

namespace BeldaRen.View.BS6.LiveParameter
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectedParameterPage : BasePage
    {
        #region Private Members

        private IActivityScheduler activityScheduler;

        private bool IsRunning = false;

        private ParameterMonitoring parameterMonitoring;

        /// <summary>
        /// Per-ECU connection settings. The offline read looks an entry up by name and takes its tx
        /// header, rx header and protocol from it.
        /// </summary>
        private List<NaClass> ecu_list;

        private ApiServices apiServices = new ApiServices();

        private SelectedParameterViewModel viewModel;
        public List<String> Parameters { get; set; }

        Stopwatch stopwatch = new Stopwatch();

        private bool IsFirstTime = true;

        /// <summary>
        /// Shared scratch value for every offline parse. It is reset to 0 before each TryParse, and
        /// TryParse also leaves 0 when it fails, so a bad value shows as 0.00.
        /// </summary>
        double decimalValue = 0;
        #endregion Private Members

        #region Public Properties


        /// <summary>
        /// Maps each product node to the code strings read from it. StartLiveParameter fills it
        /// with at most one entry per recognised ECU group. Dictionary.Add throws on a node that is
        /// already present, so a second fill on the same page would fail.
        /// </summary>
        private Dictionary<Node, List<string>> Para = new Dictionary<Node, List<String>>();
        /// <summary>
        /// True while the offline Play loop should go on. Only a Stop click or a failed pass sets
        /// it back to false.
        /// </summary>
        private bool IsPlay = false;
        /// <summary>
        /// True while a Play loop is inside its while statement. It keeps a repeated Play click
        /// from starting a second loop that would read the same ECUs at the same time.
        /// </summary>
        private bool IsPlayLoopRunning = false;
        public bool RecordingStart = false;

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Builds the page and starts one read at once, so values appear without a Play click. The
        /// Code objects in ParameterList are shared with the caller, and ecu_list must hold every
        /// ECU name the offline read looks up.
        /// </summary>
        public SelectedParameterPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, List<Code> ParameterList, User user, List<NaClass> ecu_list) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                // The list rows are the code-built templates: code, name, value and unit, and the
                // P1UFO fault-code table.
                var selector = (template.LiveParameterTempate)Resources["DataTemplateSelector"];
                selector.DefaultTemplate = new DataTemplate(new ParameterRowTemplate { root = this }.LoadDataTemplate);
                selector.P1UFOTemplate = new DataTemplate(CreateParameterCell);
                // The same view model is the binding context and the field, so the list the page
                // binds to is the one the read methods update.
                BindingContext = viewModel = new SelectedParameterViewModel();

                this.ecu_list = ecu_list;
                this.activityScheduler = activityScheduler;
                // Only the list is new here. The Code items are the caller's own objects, because
                // Code is a reference type (it is compared with null below), so the values written
                // during reads also show on the caller's items.
                viewModel.SelectedParameterList = new List<Code>(ParameterList.ToList());
                // The caption is the Play or Stop state that btnPlay_Clicked reads. The page
                // starts as stopped even though a first read is begun below.
                btnPlay.Source = "play.png";
                txtPlay.Text = "Play";
                Working = true;
                WorkingStatusText = "Reading in progress...";
                // The network state is checked only once, at construction. It decides whether the
                // first read goes through Para and StartRoutine or through the adapter.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    StartLiveParameter(viewModel.SelectedParameterList);
                }
                else
                {
                    // The call is not awaited, so the constructor returns while the first read is
                    // still pending. Failures in that read are caught inside
                    // StartLiveParameterRP1210, not by the catch here.
                    StartLiveParameterRP1210(viewModel.SelectedParameterList);
                }
            }
            catch (Exception e)
            {
                // Clearing Working hides the busy state, so a failed setup does not leave the page
                // looking as if it is still reading.
                Working = false;
                DisplayAlert("Error", "Exception duiring initialize live parameter view", "Ok");
            }
        }

        #endregion Constructor

        #region Clicked Methods

        /// <summary>
        /// Turns the selected codes into Para entries, one per known ECU, and then starts the
        /// routine. Groups whose ECUType is not EMS, IECU, ACM or TGW2 are dropped without notice.
        /// </summary>
        public void StartLiveParameter(List<Code> paraModels)
        {
            try
            {
                // GroupBy keeps groups in the order their first code appears, and keeps codes in
                // their original order within each group. Para therefore lists the ECUs in the
                // order the user's selection names them.
                var result = paraModels.GroupBy(u => u.ECUType).Select(grp => new { GroupID = grp.Key, ParameterList = grp.ToList() }).ToList();
                foreach (var item in result)
                {
                    // Each ECU type maps to one fixed node id in physicalProduct. For example, EMS
                    // codes go to the node whose id is "(1.1.0)".
                    if (item.GroupID == "EMS")
                    {
                        List<String> paras = new List<String>();
                        foreach (var itemlist in item.ParameterList)
                        {
                            paras.Add(itemlist.code);
                        }
                        // First throws if the product has no node with that id. The catch then
                        // shows the alert, and StartRoutine is never called, so nothing is read.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(1.1.0)")), paras);
                    }

                    else if (item.GroupID == "IECU")
                    {
                        List<String> paras = new List<String>();
                        foreach (var itemlist in item.ParameterList)
                        {
                            paras.Add(itemlist.code);
                        }
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(6.2.0)")), paras);
                    }
                    else if (item.GroupID == "ACM")
                    {
                        List<String> paras = new List<String>();
                        foreach (var itemlist in item.ParameterList)
                        {
                            paras.Add(itemlist.code);
                        }
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(2.1.0)")), paras);
                    }
                    else if (item.GroupID == "TGW2")
                    {
                        List<String> paras = new List<String>();
                        foreach (var itemlist in item.ParameterList)
                        {
                            paras.Add(itemlist.code);
                        }
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(12.1.0)")), paras);
                    }
                }

                // StartRoutine is reached only after every group has been added, so it sees the
                // full Para map.
                StartRoutine();
            }
            catch (Exception e)
            {
                // An error here leaves Para with only the groups added before the failure.
                Working = false;
                DisplayAlert("Error", "Exception duiring initialize live parameter list", "Ok");
            }
        }

        /// <summary>
        /// Reads every selected group once through the adapter and writes each result into the
        /// matching Code item. Groups run one after another, each awaited before the next begins.
        /// An ECU type not named below is skipped.
        /// </summary>
        public async Task StartLiveParameterRP1210(List<Code> paraModels)
        {
            try
            {
                // The grouping is the same as in StartLiveParameter. Each group becomes one
                // ReadPidValues call, made with that ECU's headers and protocol.
                var result = paraModels.GroupBy(u => u.ECUType).Select(grp => new { GroupID = grp.Key, ParameterList = grp.ToList() }).ToList();
                foreach (var item in result)
                {
                    if (item.GroupID == "EMS")
                    {
                        // FirstOrDefault gives null if ecu_list has no entry with this name. The
                        // field access on the next line then throws, and the catch shows the
                        // alert and ends the Play loop, so groups after this one are not read.
                        NaClass firstOrDefault = ecu_list.FirstOrDefault(x => x.name == "EMS");
                        ObservableCollection<ReadPidPresponseModel> pids = await this.ReadPidValues(new ObservableCollection<Code>(item.ParameterList), firstOrDefault.tx_header, firstOrDefault.rx_header, firstOrDefault.protocol);
                        // A null result leaves that group's items with the values from the
                        // previous pass. Later groups are still read.
                        if (pids != null)
                        {
                            foreach (var pid in pids)
                            {
                                // The search covers the whole selected list, not just this group.
                                // If two selected codes share an id, the first one gets every
                                // matching response.
                                var para = viewModel.SelectedParameterList.FirstOrDefault(x => x.id == pid.pidNumber);
                                if (para != null)
                                {
                                    // Three outcomes are possible. With NOERROR the value is
                                    // shown. With any other non-empty status the status text is
                                    // shown and the unit is cleared. With no status the item shows
                                    // ERR.
                                    if (!string.IsNullOrEmpty(pid.Status))
                                    {
                                        if (pid.Status == "NOERROR")
                                        {
                                            // Only a value containing a dot is reformatted. For
                                            // example, "12.5" becomes "12.50", while "7" or "1,5"
                                            // is shown as it came.
                                            bool isDouble = pid.responseValue.Contains(".");
                                            if (isDouble)
                                            {
                                                decimalValue = 0;
                                                // The parse result is ignored, so an unparsable
                                                // value with a dot shows as "0.00". The adapter
                                                // gives the value with a dot whatever the device's
                                                // culture, so it is parsed in the invariant culture.
                                                double.TryParse(pid.responseValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decimalValue);
                                                para.Values = decimalValue.ToString("0.00");

                                            }
                                            else
                                            {
                                                // A value without a dot keeps the adapter's text and
                                                // the item's unit.
                                                para.Values = pid.responseValue;
                                            }

                                        }
                                        else
                                        {
                                            // The status text takes the value's place, and the
                                            // unit is cleared so a text such as an error name does
                                            // not get a unit after it.
                                            para.Values = pid.Status;
                                            para.unit = "";
                                        }
                                    }
                                    else
                                    {
                                        // ERR marks a response that carried no status at all.
                                        para.Values = "ERR";
                                        para.unit = "";
                                    }

                                }
                            }
                        }
                    }
                    else if (item.GroupID == "IECU")
                    {
                        // The IECU group uses the same steps as EMS, with the IECU entry from
                        // ecu_list.
                        NaClass firstOrDefault = ecu_list.FirstOrDefault(x => x.name == "IECU");
                        ObservableCollection<ReadPidPresponseModel> pids = await this.ReadPidValues(new ObservableCollection<Code>(item.ParameterList), firstOrDefault.tx_header, firstOrDefault.rx_header, firstOrDefault.protocol);
                        if (pids != null)
                        {
                            foreach (var pid in pids)
                            {
                                var para = viewModel.SelectedParameterList.FirstOrDefault(x => x.id == pid.pidNumber);

                                if (para != null)
                                {
                                    if (!string.IsNullOrEmpty(pid.Status))
                                    {
                                        if (pid.Status == "NOERROR")
                                        {
                                            bool isDouble = pid.responseValue.Contains(".");
                                            if (isDouble)
                                            {
                                                decimalValue = 0;
                                                double.TryParse(pid.responseValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decimalValue);
                                                para.Values = decimalValue.ToString("0.00");

                                            }
                                            else
                                            {
                                                para.Values = pid.responseValue;
                                            }
                                        }
                                        else
                                        {

                                            para.Values = pid.Status;
                                            para.unit = "";
                                        }
                                    }
                                    else
                                    {
                                        para.Values = "ERR";
                                        para.unit = "";
                                    }
                                }
                            }
                        }
                    }
                    else if (item.GroupID == "ACM")
                    {
                        // The ACM group uses the same steps as EMS, with the ACM entry from
                        // ecu_list.
                        NaClass firstOrDefault = ecu_list.FirstOrDefault(x => x.name == "ACM");
                        ObservableCollection<ReadPidPresponseModel> pids = await this.ReadPidValues(new ObservableCollection<Code>(item.ParameterList), firstOrDefault.tx_header, firstOrDefault.rx_header, firstOrDefault.protocol);
                        if (pids != null)
                        {
                            foreach (var pid in pids)
                            {
                                var para = viewModel.SelectedParameterList.FirstOrDefault(x => x.id == pid.pidNumber);

                                if (para != null)
                                {
                                    if (!string.IsNullOrEmpty(pid.Status))
                                    {
                                        if (pid.Status == "NOERROR")
                                        {
                                            bool isDouble = pid.responseValue.Contains(".");
                                            if (isDouble)
                                            {
                                                decimalValue = 0;
                                                double.TryParse(pid.responseValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decimalValue);
                                                para.Values = decimalValue.ToString("0.00");
                                            }
                                            else
                                            {
                                                para.Values = pid.responseValue;
                                            }

                                        }
                                        else
                                        {
                                            para.Values = pid.Status;
                                            para.unit = "";
                                        }
                                    }
                                    else
                                    {
                                        para.Values = "ERR";
                                        para.unit = "";
                                    }
                                }
                            }
                        }
                    }
                    else if (item.GroupID == "TGW2")
                    {
                        // The TGW2 group uses the same steps as EMS, with the TGW2 entry from
                        // ecu_list.
                        NaClass firstOrDefault = ecu_list.FirstOrDefault(x => x.name == "TGW2");

                        ObservableCollection<ReadPidPresponseModel> pids = await this.ReadPidValues(new ObservableCollection<Code>(item.ParameterList), firstOrDefault.tx_header, firstOrDefault.rx_header, firstOrDefault.protocol);
                        if (pids != null)
                        {
                            foreach (var pid in pids)
                            {
                                var para = viewModel.SelectedParameterList.FirstOrDefault(x => x.id == pid.pidNumber);
                                if (para != null)
                                {
                                    if (!string.IsNullOrEmpty(pid.Status))
                                    {
                                        if (pid.Status == "NOERROR")
                                        {
                                            bool isDouble = pid.responseValue.Contains(".");
                                            if (isDouble)
                                            {
                                                decimalValue = 0;
                                                double.TryParse(pid.responseValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decimalValue);
                                                para.Values = decimalValue.ToString("0.00");
                                            }
                                            else
                                            {
                                                para.Values = pid.responseValue;
                                            }
                                        }
                                        else
                                        {
                                            para.Values = pid.Status;
                                            para.unit = "";
                                        }
                                    }
                                    else
                                    {
                                        para.Values = "ERR";
                                        para.unit = "";
                                    }
                                }
                            }
                        }
                    }
                }
                // The busy state is cleared only after all groups are done. In the Play loop, each
                // pass after the first leaves Working false while it reads.
                Working = false;
                WorkingStatusText = "";
            }
            catch (Exception e)
            {
                // A failed pass ends the Play loop, so the error is shown once and the loop does
                // not go on failing at once, pass after pass.
                IsPlay = false;
                // The caption changes are queued to the main thread because this catch can run
                // after an await.
                Device.BeginInvokeOnMainThread(() =>
                {
                    txtPlay.Text = "Play";
                    btnPlay.Source = "play.png";
                });
                Working = false;
                DisplayAlert("Error", "Exception duiring initialize live parameter list", "Ok");
            }
        }

        /// <summary>
        /// Points the adapter at one ECU, then reads the given codes from it. Nothing is caught
        /// here, so a failure in either call goes up to StartLiveParameterRP1210's catch.
        /// </summary>
        public async Task<ObservableCollection<ReadPidPresponseModel>> ReadPidValues(ObservableCollection<Code> pids, string tx_header, string rx_header, string protocol)
        {
            // The message filter is set with the same headers and protocol that the read uses
            // next.
            await DependencyService.Get<IConnectionRP>().SetMessageFilter(tx_header, rx_header, protocol);
            // A fixed half-second pause comes before every read, so a pass over four groups takes
            // at least two seconds beyond the reads themselves.
            await Task.Delay(500);
            // The result may be null, and the caller checks for that before using it.
            return await DependencyService.Get<IConnectionRP>().ReadPid(pids, tx_header, rx_header, protocol);
        }

        private void btnStop_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Play and Stop share this one handler, and the current caption is the only state that
        /// says which one was pressed. With no internet, Play stays inside the read loop until a
        /// later Stop click or a failed pass clears IsPlay. Any exception is swallowed, and the
        /// caption keeps whatever it last showed.
        /// </summary>
        private async void btnPlay_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The caption decides which action this click means. "Play" starts reading, and
                // any other text stops it.
                bool flag = this.txtPlay.Text == "Play";
                if (flag)
                {
                    // The busy state is shown before any read begins. In the offline loop it is
                    // cleared again after the first full pass.
                    Working = true;
                    WorkingStatusText = "Reading in progress...";
                    // The caption change is queued, not made at once. It takes effect once the
                    // handler yields, which in the offline branch is at the first await in the
                    // loop.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        txtPlay.Text = "Stop";
                        btnPlay.Source = "ic_pause.png";
                    });
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // With internet, Play only calls StartRoutine again on the Para map built
                        // at construction.
                        StartRoutine();
                    }
                    else
                    {
                        // Each pass reads every selected group once and writes the values into the
                        // list. A Stop click between passes, or a failed pass, ends the loop. A loop
                        // still finishing its pass after a Stop goes on reading, so no second loop
                        // starts beside it.
                        IsPlay = true;
                        // If a loop is still finishing a pass after Stop, this click only sets
                        // IsPlay again, and that loop carries on.
                        if (!IsPlayLoopRunning)
                        {
                            IsPlayLoopRunning = true;
                            while (IsPlay)
                            {
                                // Each pass is awaited in full before the flag is checked again.
                                await this.StartLiveParameterRP1210(viewModel.SelectedParameterList);
                            }
                            // The flag is cleared only after the loop ends, so a Play click during
                            // the last pass is picked up by this loop.
                            IsPlayLoopRunning = false;
                        }
                    }
                }
                else
                {
                    // Clearing the flag does not cancel a read that is already running. That pass
                    // still finishes and updates the list before the loop exits, unless Play is
                    // clicked again meanwhile, when the same loop goes on.
                    IsPlay = false;
                    // The caption goes back to Play at once, even though an offline pass may still
                    // be running.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        txtPlay.Text = "Play";
                        btnPlay.Source = "play.png";
                    });
                    // The network state is checked again when Stop is pressed. The branch follows
                    // the connection at that moment, not the one that was present when Play was
                    // pressed.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        parameterMonitoring.Stop();
                    }
                }
                return;
            }
            catch (Exception ex)
            {

            }
        }

        #endregion Clicked Methods
    }
}
