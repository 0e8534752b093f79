/*
 * Runs a vehicle routine that resets PRV data (as the confirmation asks) and then shows two
 * parameters read back from the vehicle. The constructor lists the given parameters sorted by
 * code. After the user confirms, BtnReset_Clicked builds a per-node monitoring request.
 * StartRoutineWithMonitoring then runs the routine on a worker thread and blocks until the
 * executor's observable completes or fails, and ReadParametersFromVehicle refreshes the list.
 * Routine status responses go through AddPreCondition, which stops the routine for known blocking
 * conditions. The routineExecutor and BackValue fields are shared across handlers, and each of the
 * four exit handlers stops the executor before removing two pages below this one and popping
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Model;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using PCLStorage;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Controls;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace BeldaRen.View.BS6.TestRoutins.BtnPressureRelieveVolveReset
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PressureReleaseVolveStartPage : BasePage
    {
        #region Variable
        private Routine routine;
        /// <summary>
        /// True while a reset is in progress, and BackClicked ignores taps while it is set. The
        /// routine's completion callback and the reset's error handler set it back to false.
        /// </summary>
        bool BackValue = false;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        /// <summary>
        /// Created anew on each reset in StartRoutineWithMonitoring and stopped by every exit
        /// handler. It is null until the first reset, hence the null-conditional Stop calls.
        /// </summary>
        IRoutineExecutor routineExecutor;
        public List<string> _parameter { get; set; }
        List<ParameterModel> parameters = new List<ParameterModel>();

        #endregion
        #region constructor
        public PressureReleaseVolveStartPage(IActivityScheduler _activityScheduler,IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user, List<Torronix.Apis.Domain.Parameters.Parameter> products_list)
             : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                // The page binds to itself, so XAML bindings resolve against this page's own
                // properties such as Parameters.
                BindingContext = this;
                routine = _routine;
                activityScheduler = _activityScheduler;
                node = _node;
                // Parameters are sorted by ParameterCode and each is wrapped in a ParameterModel
                // before being shown.
                Parameters = new List<ParameterModel>(products_list.OrderBy(x => x.ParameterCode).Select(parameter => new ParameterModel(parameter)));
                list.ItemsSource = Parameters;

            }
            catch (Exception ex)
            {

            }
        }
        public List<ParameterModel> Parameters
        {
            get
            {
                return parameters;
            }

            set
            {

                parameters = value;
                // Raises the change notification for bindings; the code that sets this property
                // also reassigns list.ItemsSource directly.
                OnPropertyChanged("Parameters");
            }
        }
        #endregion
        #region Private_Method
        public static void OnMyAsyncMethodFailed(Task task)
        {
            var ex = task.Exception;
        }
        private async void BtnReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only the Ok choice returns true; Cancel leaves every field and button as it was.
                if (await DisplayAlert("Alert", "Do u really want to reset PRV data", "Ok","Cancel"))
                {
                    Working = true;
                    WorkingStatusText = "Proccessing..";
                    
                    #region ParameterList
                    // From here Back is ignored and Reset cannot be pressed again, while Ok and
                    // Not Ok become available for leaving the page.
                    BackValue = true;
                    btnNotOk.IsEnabled = true;
                    btnOk.IsEnabled = true;
                    BtnReset.IsEnabled = false;
                    // ParameterCodes starts empty and is filled below with one entry per monitored
                    // node.
                    ParameterMonitoringOperation parameterMonitoring = new ParameterMonitoringOperation()
                    {
                        MonitoringInterval = 10,
                        ParameterCodes = new Dictionary<Node, List<string>>()
                    };
                    foreach (var item in routine.ParameterToMonitor)
                    {
                        // First throws if the physical product has no node whose id matches a
                        // monitored key. Adding a node twice throws on the duplicate dictionary
                        // key. Either exception is caught by the handler below, which stops the
                        // executor, clears Working and shows the error.
                        parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                    }
                    await StartRoutineWithMonitoring(parameterMonitoring);
                    // A start status that stops the routine has shown its message and cleared
                    // Working: nothing was reset, so nothing is read back or reported.
                    if (!Working)
                        return;
                    // These two parameter codes are read back after the routine, and their results
                    // replace the list shown on the page.
                    List<string> Params = new List<string>();
                    Params.Add("P1MDX");
                    Params.Add("P1MDY");
                    var readParameters = await ReadParametersFromVehicle(Params);
                    #endregion
                    Parameters = new List<ParameterModel>(readParameters.OrderBy(x => x.ParameterCode).Select(parameter => new ParameterModel(parameter)));
                    // Clearing ItemsSource first makes the ListView rebuild from the new list
                    // instead of keeping the old items.
                    list.ItemsSource = null;
                    list.ItemsSource = Parameters;
                    var parametersJson = JsonConvert.SerializeObject(readParameters);
                    Working = false;
                    // Stopped before the success alert; a later reset creates a new executor
                    // rather than reusing this one.
                    routineExecutor?.Stop();
                    await DisplayAlert("Successfull", "Reset Successfully", "Ok");
                };
               
               
            }
            catch (Exception ex)
            {
                routineExecutor?.Stop();
                Working = false;
                BackValue = false;
                BtnReset.IsEnabled = true;
                await DisplayAlert("Routine execution error", ex.Message, "OK");
            }

        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
           
           // Runs on the thread pool because the body blocks on the signal until the routine ends;
           // awaiting the returned task keeps the UI thread free meanwhile.
           return Task.Run(() =>
            {
                // Collects every monitored value for this run. Each monitoring response appends to
                // it, so earlier readings stay listed beneath newer ones.
                List<string> Param = new List<string>();
                RoutineDefinition routineDefinition = new RoutineDefinition() { RoutineCode = routine.Code, RoutineInput = routine.InputValue, Node = node };
                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, serviceFactory.Log, parameterMonitoring);

                // Set once by either the error callback or the completion callback; WaitOne below
                // returns only after one of them runs.
                var signal = new ManualResetEvent(false);
                Exception exception = null;
                var responses = new List<IResponse>();
                routineExecutor.Observable.Subscribe(response =>
                {
                    var parameterResponse = response as ParameterMonitoringResponse;

                    if (parameterResponse != null)
                    {
                        // Observer callbacks arrive off the UI thread, so the list update is
                        // marshalled to the main thread, and Param is only touched there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            
                            Param.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));
                            parameterList.ItemsSource = null;
                            parameterList.ItemsSource = Param;
                        });

                    }
                    responses.Add(response);
                    var result = JsonConvert.SerializeObject(response);
                    // Every response is serialized to JSON and classified by its text: any whose
                    // JSON contains RoutineStatus is read as a RoutineModel, and its status, state
                    // and progress go to AddPreCondition.
                    if (result.Contains("RoutineStatus"))
                    {
                        var item = JsonConvert.DeserializeObject<RoutineModel>(result);
                        AddPreCondition(item.RoutineStatus, item.State, item.Progress);
                    }
                    else
                    {
                        var item = JsonConvert.DeserializeObject<BeldaRen.Model.CompressionTestM.CompressionTestModel>(result);
                    }
                }, ex =>
                {
                    Working = false;
                    exception = ex;
                    signal.Set();
                }, () =>
                {
                    // Back navigation is allowed again once the routine completes normally; after
                    // an error, the reset's handler allows it again.
                    BackValue = false;
                    signal.Set();
                });

                // Start comes after Subscribe so no response or completion is missed before the
                // wait begins.
                routineExecutor.Start();
                signal.WaitOne();

                if (exception != null)
                {
                    // The error from the observable is rethrown on this task so it surfaces at the
                    // await in BtnReset_Clicked. There the catch stops the executor, clears
                    // Working, allows back and Reset again and shows the error.
                    throw exception;
                }
            });
        }
        /// <summary>
        /// Marshals to the main thread because it is called from the observer callback on a worker
        /// thread. Statuses 8, 10, 14, 15 and 19 each show their own message, stop the executor and
        /// clear Working; any other status does nothing, and the routine keeps running. Example:
        /// status 14 shows "Release the accelerator pedal" and stops the routine.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
             {
                 if (status == 8)
                 {
                     DisplayAlert("Error", "Vehicle moving", "Ok");
                     routineExecutor?.Stop();
                     Working = false;


                 }
                 else if (status == 10)
                 {
                     DisplayAlert("Error", "Stop the engine", "Ok");
                     routineExecutor?.Stop();
                     Working = false;
                 }
                 else if (status == 15)
                 {
                     DisplayAlert("Error", "Parking Break in off condition", "Ok");
                     routineExecutor?.Stop();
                     Working = false;
                 }
                 else if (status == 14)
                 {
                     DisplayAlert("Error", "Release the accelerator pedal", "Ok");
                     routineExecutor?.Stop();
                     Working = false;
                 }
                 else if (status == 19)
                 {
                     DisplayAlert("Alert", "Turn the key to ON position", "Ok");
                     routineExecutor?.Stop();
                     Working = false;
                 }
                
             });
        }
        /// <summary>
        /// Reads the named parameters on a worker thread, blocking on an AutoResetEvent until the
        /// reader's observable completes or fails, then returns every result gathered.
        /// </summary>
        private Task<List<Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                var parameters = new List<Parameter>();
                var parameterReader = new ParameterReader(activityScheduler, "XW000002", serviceFactory.Log,
                    parametersToRead);
                Exception exception = null;
                var autoReset = new AutoResetEvent(false);
                parameterReader.Observable.Subscribe(x =>
                {
                    // A warning records its error but does not release the wait, so reading
                    // continues. The most recent error recorded is thrown once the observable
                    // ends, even when it completed normally.
                    var warning = x as WarningResponse;
                    if (warning != null)
                    {
                        exception = warning.Error;
                        return;
                    }
                    // Responses of any other type are ignored; a single reader response can add
                    // several results.
                    var parameterResponse = x as ParameterReaderResponseBase;
                    if (parameterResponse == null)
                        return;

                    parameters.AddRange(parameterResponse.ParameterResults);
                }, ex =>
                {
                    exception = ex;
                    autoReset.Set();
                }, () =>
                {
                    autoReset.Set();
                });

                // Completion is tracked only through the observable callbacks, which release the
                // wait below.
                parameterReader.ExecuteAsync();
                autoReset.WaitOne();

                if (exception != null)
                {
                    throw exception;
                }

                return parameters;
            });
        }
        private async void btnOk_Clicked(object sender, EventArgs e)
        {

            try
            {
                routineExecutor?.Stop();
                // Runs twice, each time removing the page just beneath this one. Example: a stack
                // of A, B, C and this page becomes A, B, this, then A, this, and PopAsync then
                // returns to A.
                for (int i = 1; i <3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
              
            }
            catch (Exception ex)
            {

            }
        }
        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The alert is awaited, so the routine is stopped and navigation starts only after
                // the user dismisses it.
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                routineExecutor?.Stop();
                for (int i = 1; i<3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
              
            }
            catch (Exception ex)
            {

            }
        }
        void BackClicked(object sender, EventArgs e)
        {
            // Ignored while a reset is running; otherwise the page is left the same way as in the
            // Ok handler.
            if (!BackValue)
            {
                routineExecutor?.Stop();
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                Navigation.PopAsync();
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page can only be left
            // through its own buttons.
            return true;
        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            // Unlike BackClicked, exit stops the routine and leaves even while a reset is still
            // running.
            routineExecutor?.Stop();

            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        #endregion
    }
}
