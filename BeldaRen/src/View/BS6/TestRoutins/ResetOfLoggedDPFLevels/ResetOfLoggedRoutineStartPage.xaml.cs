/*
 * A Xamarin.Forms page that asks the user to confirm a reset of logged DPF levels, runs the reset
 * routine on a vehicle node, and shows the parameter values read back afterwards. The reset
 * handler builds a monitoring request from the routine's monitored parameters. It then runs the
 * routine on a background task that blocks until the executor's observable ends, and reads two
 * parameters into the bound Parameters list. The shared routineExecutor field is created by that
 * background run and stopped by the OK, Not OK and Exit handlers. BackValue marks a reset in
 * progress and gates BackClicked, while the hardware back button is always consumed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.BS6.TestRoutins.DPfValueReset_OBDII;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using System.Reactive.Disposables;

using Xamarin.Forms;
using Task = System.Threading.Tasks.Task;
using Xamarin.Forms.Xaml;
using System.Linq;
using Torronix.Apis.Security.Users;
using BeldaRen.Views;
using BeldaRen.Services;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;

namespace BeldaRen.View.BS6.TestRoutins.ResetOfLoggedDPFLevels
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetOfLoggedRoutineStartPage : BasePage
    {
        /// <summary>
        /// Supplies the routine code, the input value and the per-node parameter codes to monitor
        /// when the routine is started.
        /// </summary>
        Routine routine;
        /// <summary>
        /// Starts false, is set true when a reset begins, and is cleared only by the routine
        /// observable's completion callback; while it is true, BackClicked does nothing.
        /// </summary>
        bool BackValue;

        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        /// <summary>
        /// Stays null until the first reset, so every handler calls Stop through a null-conditional
        /// and works before any routine has run.
        /// </summary>
        private IRoutineExecutor routineExecutor;


        public List<string> _parameter { get; set; }
        List<DPFModel> parameters;
        public List<DPFModel> Parameters
        {
            get { return parameters; }
            set
            {
                parameters = value;
                // Raising the change is what refreshes the binding, so updates must replace the
                // whole list rather than mutate it.
                OnPropertyChanged("Parameters");
            }
        }


        public ResetOfLoggedRoutineStartPage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, Routine _routine, Node _node, User user, List<Parameter> products_list) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();

            routine = _routine;

            activityScheduler = _activityScheduler;
            node = _node;
            // Builds the initial display by sorting the supplied parameters by code and wrapping
            // each one in a DPFModel.
            Parameters = new List<DPFModel>(products_list.OrderBy(x => x.ParameterCode).Select(parameter => new DPFModel(parameter)));
        }

        public static void OnMyAsyncMethodFailed(Task task)
        {
            var exception = task.Exception;
        }

        private async void BtnReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (await DisplayAlert("Alert", "Do you want to reset DPF Level", "Ok", "Cancel"))
                {
                    // Nothing below runs if the user picks Cancel.
                    Working = true;
                    WorkingStatusText = "Proccessing..";
                    BackValue = true;
                    // Both result buttons stay disabled during the run and are re-enabled only on
                    // the success path, not in the catch.
                    btnNotOk.IsEnabled = false;
                    btnOk.IsEnabled = false;

                    var _parameterMonitoringOperation = new ParameterMonitoringOperation()
                    {
                        MonitoringInterval = 10,
                        ParameterCodes = new Dictionary<Node, List<string>>()
                    };

                    foreach (var item in routine.ParameterToMonitor)
                    {
                        // Maps each routine node key to the physical node with the same id. First
                        // throws if none matches, and Dictionary.Add throws on a duplicate node;
                        // both end up in the catch.
                        _parameterMonitoringOperation.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)),
                            item.Value);
                    }

                    // Awaited so the read-back starts only after the routine has finished; an
                    // error from the routine surfaces here and goes to the catch.
                    await StartRoutineWithMonitoring(_parameterMonitoringOperation);


                    // These two codes are the values read back and shown after the reset.
                    List<string> lstParameters = new List<string>();
                    lstParameters.Add("P1HTL");
                    lstParameters.Add("P1HTM");

                    var result = await ReadParametersFromVehicle(lstParameters);

                    Parameters = new List<DPFModel>(result.OrderBy(x => x.ParameterCode).Select(parameter => new DPFModel(parameter)));

                    var resultJson = JsonConvert.SerializeObject(result);

                    await DisplayAlert("Alert", "Routine completed successfully", "Ok");
                    // Stop is also called after a normal completion, before the result buttons are
                    // re-enabled.
                    routineExecutor?.Stop();
                    btnOk.IsEnabled = true;
                    btnNotOk.IsEnabled = true;
                    // Disabling Reset after a success limits the page to one reset per visit.
                    BtnReset.IsEnabled = false;
                    Working = false;
                }
            }
            catch (Exception ex)
            {
                routineExecutor?.Stop();
                // Shows the message and stack trace; Working is cleared, but the OK and Not OK
                // buttons stay disabled.
                await DisplayAlert("Alert", ex.Message + " \n\n " + ex.StackTrace, "Ok");
                Working = false;
            }
        }



        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // Runs on the thread pool because the body blocks on a wait handle until the routine
            // ends, which keeps the UI thread free.
            return Task.Run(() =>
            {

                var routineDefinition = new RoutineDefinition { RoutineCode = routine.Code, RoutineInput = routine.InputValue, Node = node };

                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, ServiceFactory.Log, parameterMonitoring);

                var signal = new ManualResetEvent(false);
                Exception otherException = null;

                // Responses are ignored; only the terminal callbacks matter. An error stores the
                // exception and releases the wait, and completion clears BackValue and releases
                // it.
                var subscription = routineExecutor.Observable.Subscribe(response =>
                {
                },
                    x =>
                    {
                        Working = false;

                        otherException = x;
                        signal.Set();
                    },
                    () =>
                    {
                        BackValue = false;
                        signal.Set();
                    });

                // Start routine
                routineExecutor.Start();

                // Wait for completion of the routine
                signal.WaitOne();
                // Disposed only after the wait returns, so neither callback can touch a disposed
                // event.
                subscription.Dispose();
                signal.Dispose();

                if (otherException != null)
                {
                    // Rethrowing inside Task.Run faults the returned task, which makes the
                    // awaiting handler throw.
                    throw otherException;
                }
            });
        }

        private System.Threading.Tasks.Task<List<Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                // Accumulates results across every response received before completion.
                var parameters = new List<Parameter>();

                var parameterReader = new ParameterReader(activityScheduler, "XW000002", ServiceFactory.Log, parametersToRead);

                Exception otherException = null;
                var autoReset = new AutoResetEvent(false);

                var subscription = parameterReader.Observable.Subscribe(x =>
                {
                    var warningResponse = x as WarningResponse;
                    var parameterReaderResponseBase = x as ParameterReaderResponseBase;

                    // A warning only records its error and does not end the read. Its error is
                    // thrown after completion unless a later warning or onError replaces it.
                    if (warningResponse != null)
                    {
                        otherException = warningResponse.Error;
                        return;
                    }

                    // Any other response type is skipped.
                    if (parameterReaderResponseBase == null)
                    {
                        return;
                    }
                    // Results from several responses are concatenated in arrival order.
                    parameters.AddRange(parameterReaderResponseBase.ParameterResults);

                }, ex =>
                {
                    otherException = ex;
                    autoReset.Set();
                }, () =>
                {
                    autoReset.Set();
                });

                // Start reading of parameter.
                parameterReader.ExecuteAsync();

                // Wait for completion
                autoReset.WaitOne();
                subscription.Dispose();
                autoReset.Dispose();

                // Check for completion result
                if (otherException != null)
                {
                    throw otherException;
                }
                
                // Returned only when no warning or error was recorded; it may be empty if no
                // result responses arrived.
                return parameters;
            });

        }

        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Removes the page below this one twice (i = 1 and 2), then pops this page. For a
                // stack [A, B, C, D, this], D and C are removed, the pop shows B, and any
                // exception is swallowed.
                routineExecutor?.Stop();
                {
                    for (int i = 1; i < 3; i++)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    }
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            { }
        }

        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Shows the advisory first, then leaves three levels back the same way as OK.
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                routineExecutor?.Stop();
                {
                    for (int i = 1; i < 3; i++)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    }
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            { }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so leaving the page is possible
            // only through the on-page buttons.
            return true;
        }

        private async void BackClicked(object sender, EventArgs e)
        {
            // Does nothing while a reset is running. Otherwise the loop body runs once, removing
            // the page below and popping this one, which goes two levels back.
            if (!BackValue)
            {
                for (int i = 1; i < 2; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    Navigation.PopAsync();
                }
            }

        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            // Same three-level exit as OK, without the try/catch, so a stack shallower than three
            // pages below would throw here.
            routineExecutor?.Stop();
            {
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }

                Navigation.PopAsync();
            }

        }
    }
}
