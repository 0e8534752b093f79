/*
 * This page shows vehicle parameters as DPFModel rows and, once the user confirms, runs a
 * diagnostic routine with parameter monitoring, then reads two parameters back into the list. The
 * routine and the reader each run on a Task.Run worker that blocks on a wait handle until their
 * observable completes or fails; an error is rethrown so the awaiting click handler catches it.
 * routineExecutor is shared state: StartRoutineWithMonitoring creates it, and the reset, OK, Not
 * OK and Exit handlers stop it. BackValue blocks the back handler while a reset is running, and
 * every exit path removes earlier pages below this one before popping.
 */
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using MigraDocCore.DocumentObjectModel.Tables;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.ProductHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.DPfValueReset_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPfValueReset_OBDIIRoutineStartPage : BasePage
    {
        public List<string> _parameter { get; set; }
        List<DPFModel> parameters;
        readonly IActivityScheduler activityScheduler;
        BeldaRen.Models.Routine routine;
        readonly Node node;
        IRoutineExecutor routineExecutor;
        /// <summary>
        /// Set to true when a reset starts and back to false when the routine's observable
        /// completes; while it is true BackClicked does nothing.
        /// </summary>
        bool BackValue;
        public List<DPFModel> Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
                // Raising the notification lets bindings refresh whenever the whole list is
                // replaced, as the constructor and the reset handler do.
                OnPropertyChanged("Parameters");
            }
        }
        
        public DPfValueReset_OBDIIRoutineStartPage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, BeldaRen.Models.Routine _routine, Node _node, Torronix.Apis.Security.Users.User user,List<Torronix.Apis.Domain.Parameters.Parameter> products_list) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            activityScheduler = _activityScheduler;
            node = _node;
            // Rows are sorted by ParameterCode so the list order does not depend on the order the
            // caller supplied.
            Parameters = new List<DPFModel>(products_list.OrderBy(x=>x.ParameterCode).Select(parameter => new DPFModel(parameter)));
        }
        public static void OnMyAsyncMethodFailed(Task task)
        {
            // Reading Task.Exception marks a faulted task's exception as observed.
            var Exception = task.Exception;
        }
        #region Event 
        private async void BtnReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                var result = await DisplayAlert("Alert", "Do you want to reset DPF Level", "Ok", "Cancel");
                // Cancel returns false, so nothing runs and the buttons keep their state.
                if (result)
                {
                    Working = true;
                    WorkingStatusText = "Proccessing..";
                    BackValue = true;
                    // OK and Not OK stay disabled until the routine and the read-back both
                    // succeed.
                    btnNotOk.IsEnabled = false;
                    btnOk.IsEnabled = false;
                    var monitoring = new ParameterMonitoringOperation() { MonitoringInterval = 10, };
                    monitoring.ParameterCodes = new Dictionary<Node, List<string>>();
                    foreach (var item in routine.ParameterToMonitor)
                    {
                        // First throws if no physical node has a matching Id, and Add throws on a
                        // duplicate node; both land in the catch below.
                        monitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                    }
                    await StartRoutineWithMonitoring(monitoring);
                    List<string> parameterCodes = new List<string>();
                    parameterCodes.Add("P1HTL");
                    parameterCodes.Add("P1IOD");
                    // After the routine finishes, P1HTL and P1IOD are read back so the list shows
                    // their values after the reset.
                    var parameters = await ReadParametersFromVehicle(parameterCodes);
                    Parameters = new List<DPFModel>(parameters.OrderBy(x => x.ParameterCode).Select(parameter => new DPFModel(parameter)));
                    string st = JsonConvert.SerializeObject(parameters);
                    await DisplayAlert("Alert", "Routine completed successfully", "Ok");
                    routineExecutor?.Stop();
                    btnOk.IsEnabled = true;
                    btnNotOk.IsEnabled = true;
                    // Reset is disabled after success, so the routine runs at most once per visit
                    // to the page.
                    BtnReset.IsEnabled = false;
                    Working = false;
                }                
            }
            catch (Exception ex)
            {
                // Any failure in the routine or the read-back stops the executor and shows the
                // message with its stack trace.
                routineExecutor?.Stop();
                await DisplayAlert("Alert", ex.Message + " \n\n " + ex.StackTrace, "Ok");
                Working = false;
            }
        }
        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                var routineDefinition = new RoutineDefinition
                {
                    RoutineCode = routine.Code,
                    RoutineInput = routine.InputValue,
                    Node = node
                };

                // The executor is assigned before Start so the other handlers can stop it even
                // while this worker is still blocked.
                routineExecutor =
                    new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, serviceFactory.Log,
                        parameterMonitoring);

                // Blocks this pool thread until either OnError or OnCompleted sets the event;
                // OnNext responses are ignored.
                var signal = new ManualResetEvent(false);
                Exception exception = null;
                var items= new List<IResponse>();
                routineExecutor.Observable.Subscribe(response => { },
                    x =>
                    {
                        Working = false;
                        exception = x;
                        signal.Set();
                    }, () =>
                    {
                        // Completion clears BackValue, which enables BackClicked again.
                        BackValue = false;
                        signal.Set();
                    });
                routineExecutor.Start();
                signal.WaitOne();

                if (exception != null)
                {
                    // Rethrowing inside Task.Run faults the task, so the await in BtnReset_Clicked
                    // raises this exception.
                    throw exception;
                }
            });
        }
        private Task<List<Torronix.Apis.Domain.Parameters.Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                var parameters = new List<Torronix.Apis.Domain.Parameters.Parameter>();

                var reader = new ParameterReader(activityScheduler, "XW000002", serviceFactory.Log,
                    parametersToRead, ParameterProperties.Label);
                Exception exception = null;
                var signal = new AutoResetEvent(false);
                reader.Observable.Subscribe(x =>
                    {
                        ///take care of WarningResponse if present

                        if (x is WarningResponse exceptionResponse)
                        {
                            exception = exceptionResponse.Error;
                            return;
                        }

                        // Responses of any other type are skipped without adding results.
                        if (!(x is ParameterReaderResponseBase response))
                        {
                            return;
                        }

                        parameters.AddRange(response.ParameterResults);
                    },
                    ex =>
                    {
                        exception = ex;
                        signal.Set();
                    }, () =>
                    {
                        signal.Set();
                    });
                ;
                reader.ExecuteAsync();
                // Waits for completion or error; results are appended on the observable's
                // callbacks before the signal is set.
                signal.WaitOne();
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
                // The loop runs twice (i = 1, 2), each time removing the page just below this one.
                // Example: stack [A, B, C, D, this] becomes [A, B, this], and PopAsync then shows
                // B. Exceptions, such as too short a stack, are swallowed by the catch.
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
        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The advice is shown before leaving, so navigation waits until the user dismisses
                // it.
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                routineExecutor?.Stop();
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
        protected override bool OnBackButtonPressed()
        {
            // Returning true suppresses the hardware back button, so this page is left only
            // through its own buttons.
            return true;
        }
        private async void BackClicked(object sender, EventArgs e)
        {
            if (BackValue == false)
            {

                // The loop body runs once (only i = 1), removing one page below this one and then
                // popping, which lands two pages back.
                for (int i = 1; i < 2; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    Navigation.PopAsync();
                }

            }
        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {

            routineExecutor?.Stop();
            // Navigation is the same as in btnOk_Clicked, but here there is no try/catch, so a
            // failure in RemovePage reaches the async void handler.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        #endregion

    }
}
