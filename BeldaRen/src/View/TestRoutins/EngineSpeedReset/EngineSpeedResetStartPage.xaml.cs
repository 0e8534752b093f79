/*
 * Runs an engine data reset on a vehicle and shows the resulting parameter values. After the user
 * confirms, BtnReset_Clicked starts a routine with parameter monitoring on a background thread and
 * waits for it to finish. It then reads two parameter codes, chosen by App.Bs, and shows them in
 * the grid. While the routine runs, any response that carries a RoutineStatus is passed to
 * AddPreCondition, which shows a prompt for it. The BackValue flag blocks the back button during a
 * run, and every exit path removes the two pages below this one before popping.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Model.RoutineModel;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Views;
using System.Linq;
using System.Threading;
using Plugin.Connectivity;
using Torronix.Apis.Security.Users;
using BeldaRen.Controls;

namespace BeldaRen.View.TestRoutins.EngineSpeedReset
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineSpeedResetStartPage : BasePage
    {
        /// <summary>
        /// Routine supplied by the caller; its Code and InputValue form the routine definition, and
        /// its ParameterToMonitor map selects the nodes and parameter codes to monitor.
        /// </summary>
        Routine routine;
        /// <summary>
        /// True while a reset is running, and BackClicked navigates only when it is false.
        /// BtnReset_Clicked sets it; it is cleared when the routine stream completes or the reset
        /// fails.
        /// </summary>
        bool BackValue;
        readonly IActivityScheduler activityScheduler;
        readonly Node node;
        /// <summary>
        /// Created anew on each StartRoutineWithMonitoring call and kept so that the error handler
        /// and BtnExitClicked can stop it; it is null until the first reset, hence the
        /// null-conditional Stop calls.
        /// </summary>
        IRoutineExecutor routineExecutor;
        /// <summary>
        /// Replaced with an empty list at each routine start, then filled on the main thread with
        /// "code - value" text from monitoring responses.
        /// </summary>
        public List<string> _parameter { get; set; }
        List<ParameterModel> parameters;
        public EngineSpeedResetStartPage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, 
            Routine _routine, Node _node, User user, List<Torronix.Apis.Domain.Parameters.Parameter> products_list) :
          base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {

                InitializeComponent();
                routine = _routine;
                activityScheduler = _activityScheduler;
                node = _node;
                // The initial grid shows the caller's parameters sorted by ParameterCode, each
                // wrapped in a ParameterModel.
                Parameters = new List<ParameterModel>(products_list.OrderBy(x => x.ParameterCode).Select(parameter => new ParameterModel(parameter)));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Raises a change notification on every set so that bindings refresh; callers replace the
        /// whole list rather than editing it in place.
        /// </summary>
        public List<ParameterModel> Parameters
        {
            get { return parameters; }
            set
            {
                parameters = value;
                OnPropertyChanged("Parameters");
            }
        }

        async void BtnReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens unless the user picks Ok; Cancel returns false and the method
                // ends with the buttons unchanged.
                bool ans = await DisplayAlert("Alert", "Do you want to reset engine data", "Ok", "Cancel");
                if (ans == true)
                {
                    Working = true;
                    WorkingStatusText = "Proccessing..";
                    BackValue = true;

                    //START Parameter Monitoring.
                    ParameterMonitoringOperation parameterMonitoringForStart = new ParameterMonitoringOperation();
                    parameterMonitoringForStart.MonitoringInterval = 10;
                    parameterMonitoringForStart.ParameterCodes = new Dictionary<Node, List<string>>();

                    // Each monitored node key is matched by NodeId.Id against the physical
                    // product's nodes. First throws if no node matches, and Add throws on a
                    // duplicate node; either case lands in the catch below.
                    foreach (var item in routine.ParameterToMonitor)
                        parameterMonitoringForStart.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);


                    // The routine must finish before the parameter read. This await returns only
                    // after the routine stream completes or errors, and an error is rethrown here.
                    await StartRoutineWithMonitoring(parameterMonitoringForStart);

                    List<string> para = new List<string>();
                   
                    // The two codes to read depend on App.Bs: one pair when it equals "BS6", the
                    // other pair for any other value, including null.
                    if (App.Bs == "BS6")
                    {

                        para.Add("P1I80");
                        para.Add("P1QCQ");
                    }
                    else
                    {
                        para.Add("P1RZE");
                        para.Add("P1RZF");
                    }

                    List<Torronix.Apis.Domain.Parameters.Parameter> param = await ReadParametersFromVehicle(para);
                    // The grid is replaced by the read results sorted by ParameterCode, so after a
                    // reset it shows only the returned parameters.
                    Parameters = new List<ParameterModel>(param.OrderBy(x => x.ParameterCode).Select(parameter => new ParameterModel(parameter)));

                    var p = JsonConvert.SerializeObject(param);
                    Working = false;
                    DisplayAlert("Successfull", "Reset Successfully", "Ok");
                    // After success the result buttons are enabled and reset is disabled, so a
                    // second reset is not offered on this page.
                    btnOk.IsEnabled = true;
                    btnNotOk.IsEnabled = true;
                    BtnReset.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
                BtnReset.IsEnabled = false;
                // Stops any executor created by this or an earlier run before the buttons and
                // flags are restored.
                routineExecutor?.Stop();
                // A failure whose message contains "A task was canceled" is treated as the end of
                // the test, and after the prompt reset is enabled again for a retry. Any other
                // failure leaves reset disabled.
                if (ex.Message.Contains("A task was canceled"))
                {
                    await DisplayAlert("Status", "Test completed if needed start test again.", "OK");
                    btnNotOk.IsEnabled = true;
                    btnOk.IsEnabled = true;
                    BtnReset.IsEnabled = true;
                }
                // Clearing BackValue lets the back handler navigate again.
                BackValue = false;
                Working = false;
            }
        }
        /// <summary>
        /// Reading the task's Exception marks a faulted task's exception as observed; nothing else
        /// is done with it.
        /// </summary>
        public static void OnMyAsyncMethodFailed(Task task)
        {
            // Avoid warning
            Exception ex = task.Exception;
        }
        Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // Runs on a thread-pool thread because it blocks on a wait handle until the routine
            // ends; the calling handler awaits the returned task.
            return Task.Run(() =>
            {

                _parameter = new List<string>();
                // Context
                RoutineDefinition rdef = new RoutineDefinition { RoutineCode = this.routine.Code, RoutineInput = this.routine.InputValue, Node = this.node };
                // The executor is stored in the field before subscribing and starting, so other
                // handlers can stop it while this thread is blocked.
                routineExecutor = new RoutineWithMonitoring(this.activityScheduler, "XW000002", rdef, serviceFactory.Log, parameterMonitoring);

                // Start routine
                var signal = new ManualResetEvent(false);
                Exception exception = null;
                List<Torronix.ApciPlus.ApciOnlineStorage.IResponse> adapterResponses = new List<Torronix.ApciPlus.ApciOnlineStorage.IResponse>();

                // Execute in a 'slow and synchrounous' way.
                var subscription = routineExecutor.Observable.Subscribe(response =>
                {
                    ParameterMonitoringResponse parameterResponse = response as ParameterMonitoringResponse;
                    if (parameterResponse != null)
                    {
                        // The list is changed on the main thread. The return inside this lambda
                        // only ends that callback, so the same response still goes through the
                        // status check below.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _parameter.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));


                            return;
                        });
                    }
                    // Each response is serialized to JSON, and any response whose text contains
                    // "RoutineStatus" is read back as a RoutineModel so its status, state and
                    // progress can be passed on. For example, a response with RoutineStatus 10
                    // ends in the "Stop the engine" prompt.
                    string resdata = JsonConvert.SerializeObject(response);
                    if (resdata.Contains("RoutineStatus"))
                    {
                        var statusModel = JsonConvert.DeserializeObject<RoutineModel>(resdata);
                        AddPreCondition(statusModel.RoutineStatus, statusModel.State, statusModel.Progress);
                    }



                }, ex =>
                {

                    // The error is kept and rethrown on this pool thread after the wait, so the
                    // awaiting handler's catch receives it.
                    exception = ex;
                    signal.Set();
                }
                , () =>
                {
                    // Completion clears BackValue and releases the wait.
                    BackValue = false;
                    signal.Set();

                }
                );

                // The subscription is in place before Start is called. WaitOne then blocks until
                // OnError or OnCompleted sets the signal.
                routineExecutor.Start();
                signal.WaitOne();
                subscription.Dispose();
                signal.Dispose();
                if (exception != null) { throw exception; }
                return;
            });
        }
        /// <summary>
        /// Shows a prompt for the routine status codes listed below and clears the busy state; any
        /// other code is ignored. Only status is used.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress)
        {
            // Called from the routine subscription on a background thread, so the prompt and the
            // Working change are marshalled to the main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                var routinestatus = status;
                if (routinestatus == 8)
                {
                    DisplayAlert("Error", "Vehicle moving", "Ok");
                    Working = false;
                    return;
                }
                else if (routinestatus == 10)
                {
                    DisplayAlert("Error", "Stop the engine", "Ok");
                    Working = false;
                    return;
                }
                else if (routinestatus == 15)
                {
                    DisplayAlert("Error", "Parking Break in off condition", "Ok");
                    Working = false;
                    return;
                }
                else if (routinestatus == 14)
                {
                    DisplayAlert("Error", "Release the accelerator pedal", "Ok");
                    Working = false;
                    return;
                }
                else if (routinestatus == 19)
                {
                    DisplayAlert("Alert", "Turn the key to ON position", "Ok");
                    Working = false;
                    return;
                }

            });
        }

        Task<List<Torronix.Apis.Domain.Parameters.Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                List<Torronix.Apis.Domain.Parameters.Parameter> parameters = new List<Torronix.Apis.Domain.Parameters.Parameter>();

                // Reads the requested codes with default properties; results arrive as
                // ParameterReaderResponseBase items and are collected in arrival order.
                ParameterReader operation = new ParameterReader(activityScheduler, "XW000002", serviceFactory.Log, parametersToRead, ParameterProperties.Default);
                Exception exception = null;
                AutoResetEvent autoReset = new AutoResetEvent(false);

                var subscription = operation.Observable.Subscribe(
                    x =>
                    {
                        // A WarningResponse does not end the read. Its error is only stored and
                        // thrown after completion, so a warning turns the whole read into a
                        // failure even if values arrived. A later warning overwrites an earlier
                        // one.
                        if (x is WarningResponse)
                        {
                            exception = ((WarningResponse)x).Error;

                            return;
                        }

                        var result = x as ParameterReaderResponseBase;
                        // Responses of any other type are ignored.
                        if (result == null)
                            return;

                        parameters.AddRange(result.ParameterResults);
                    },

                    ex =>
                    {
                        exception = ex;
                        autoReset.Set();
                    },

                    () => { autoReset.Set(); }
                 );

                // ExecuteAsync is not awaited. Completion is detected through the observable,
                // which sets autoReset from OnCompleted or OnError.
                operation.ExecuteAsync();
                autoReset.WaitOne();
                subscription.Dispose();
                autoReset.Dispose();
                if (exception != null) { throw exception; }
                return parameters;
            });
        }

        async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The loop runs twice (i = 1 and i = 2), each time removing the page just below
                // this one. Together with PopAsync, three pages leave the stack, so it must hold
                // at least two pages below this one.
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
            }

        }
        async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {

                // The prompt is awaited, so navigation happens only after the user dismisses it;
                // the navigation itself matches btnOk_Clicked.
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back button, so the user can leave only through the
        /// page's own buttons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        async void BackClicked(object sender, EventArgs e)
        {
            // While a reset runs (BackValue true), the click is ignored.
            if (!BackValue)
            {
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                Navigation.PopAsync();
            }
        }

        async void BtnExitClicked(object sender, EventArgs e)
        {
            // Unlike BackClicked, exit is allowed during a run: any executor is stopped first,
            // then the same three-page navigation is done.
            routineExecutor?.Stop();
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);               
            }
            Navigation.PopAsync();
        }

    }
}
