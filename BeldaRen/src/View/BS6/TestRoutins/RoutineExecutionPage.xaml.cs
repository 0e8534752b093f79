/*
 * Runs one routine on a product node from a Xamarin.Forms page and shows its progress and
 * monitored parameter values as it runs. The start handler builds a parameter monitoring operation
 * from the routine's monitored parameters and hands it to a worker task. That task creates the
 * executor, subscribes to its observable and blocks on a ManualResetEvent until the observable
 * completes or fails. Each response becomes a status row through AddData, and monitoring responses
 * also add value rows. Both list controls are rebound on the main thread. The routineExecutor
 * field is replaced on every run and read by the stop handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Torronix.Apis.Logging.Log4Net;
using Torronix.Apis.Logging;
using Newtonsoft.Json;

namespace BeldaRen.View.BS6.TestRoutins
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoutineExecutionPage : BasePage
    {
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        /// <summary>
        /// Assigned inside the worker task when a run starts. Before any start it is null, so the
        /// stop handler does nothing.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        public List<string> Parameters { get; set; }
      public  List<string> StatusLines { get; set; } = new List<string>();
        int ij;

        StackLayout mainStack = new StackLayout()
        {
            Spacing = 15,
            Orientation = StackOrientation.Vertical
        };

        public RoutineExecutionPage(IServiceFactory serviceFactory, Product product, IActivityScheduler activityScheduler, Routine routine, Node node, User user)
            : base(serviceFactory, product, user)
        {
            InitializeComponent();
            this.routine = routine;
            this.activityScheduler = activityScheduler;
            this.node = node;
            parameterMonitoringEntry.Text = "P1EMX, P1EMX";

            IsScalarRoutine();
        }

        private bool IsScalarRoutine()
        {
            // Only a ScalarValue<Int32> input gives true; a null input or any other value type
            // gives false.
            return routine.InputValue is ScalarValue<Int32>;
        }

        private async void StartRoutineButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Running routine " + routine.Code + "...";

                var parameterMonitoring = new ParameterMonitoringOperation();
                parameterMonitoring.MonitoringInterval = 10;
                parameterMonitoring.ParameterCodes = new Dictionary<Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    // First throws InvalidOperationException when no product node has the key's
                    // id, and the generic catch below shows that as an alert. Add throws
                    // ArgumentException when two entries resolve to the same dictionary key.
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // Awaiting the task rethrows the exception thrown inside it. So an observable
                // error of type ParallelExecutionException reaches the first catch, and any other
                // error reaches the second.
                await StartRoutineWithMonitoring(parameterMonitoring);
                await DisplayAlert("Routine completed", "Routine '" + routine.Code + " " + routine.Caption + "' completed.", "OK");
            }
            catch (ParallelExecutionException parallelError)
            {
                serviceFactory.Log.Error($"{parallelError}");
                // Joins the root message of each inner exception; inner failures "A" and "B" give
                // the text "A : B".
                await DisplayAlert("Routine execution error", string.Join(" : ", parallelError.Exceptions.Select(exception => exception.GetRootException().Message)), "OK");
            }
            catch (Exception ex)
            {
                serviceFactory.Log.Error($"{ex}");
                await DisplayAlert("Routine execution error", ex.Message, "OK");
            }
            finally
            {
                // Runs on success and on both catch paths, so the busy state is always cleared
                // when the handler ends.
                Working = false;
            }
        }

        private async void StopRoutineButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                routineExecutor?.Stop();
                // Clears the busy state right away, without waiting for the running task; the
                // start handler's finally clears it again when the task ends.
                Working = false;
            }
            catch (Exception ex)
            {
                serviceFactory.Log.Error($"{ex}");
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        private Task StartRoutine()
        {
            // Uses the same blocking wait as StartRoutineWithMonitoring but without monitoring,
            // and only collects responses.
            return Task.Run(() =>
            {
                routineExecutor = new RoutineExecutor(activityScheduler, "XW000002", routine.Code, routine.InputValue, node, serviceFactory.Log);
                // Set by either onError or onCompleted. WaitOne blocks a thread-pool thread, not
                // the UI thread.
                var signal = new System.Threading.ManualResetEvent(false);
                var exception = default(Exception);
                var responses = new List<IResponse>();
                routineExecutor.Observable.Subscribe(onNext: response =>
                {
                    responses.Add(response);
                },
                onError: x =>{
                    exception = x;
                    signal.Set();
                },
                onCompleted: () => signal.Set());

                routineExecutor.Start();
                signal.WaitOne();

                if (exception != null)
                {
                    // Rethrowing inside the task passes the observable's error to whoever awaits
                    // the returned task.
                    throw exception;
                }
            });
        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                // A new list on each run, so values from an earlier run drop out once the control
                // is rebound.
                Parameters = new List<string>();

                var routineDefinition = new Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.RoutineDefinition { RoutineCode = routine.Code, RoutineInput = routine.InputValue, Node = node };
                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, serviceFactory.Log, parameterMonitoring);
                var signal = new System.Threading.ManualResetEvent(false);
                var exception = default(Exception);
                var responses = new List<IResponse>();
                var subscription = routineExecutor.Observable.Subscribe(onNext: response =>
                {
                    var parameterResponse = response as ParameterMonitoringResponse;
                    if (parameterResponse != null)
                    {
                        // Touches controls, so it must run on the main thread. Setting ItemsSource
                        // to null first makes the list refresh, since the same list instance is
                        // assigned again.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode+" - "+ParameterItem.ValueToString(x.Value.Value)));
                            parameterList.ItemsSource = null;
                            parameterList.ItemsSource = Parameters;
                        });
                    }
                    responses.Add(response);
                    // Serializes the response and deserializes it as RoutineModel, reading its
                    // status, state, progress and identifier by property name. Every response
                    // takes this path, monitoring ones included. Newtonsoft leaves properties that
                    // have no matching JSON member unset.
                    var model = JsonConvert.DeserializeObject<BeldaRen.Model.RoutineModel.RoutineModel>(JsonConvert.SerializeObject(response));
                    AddData(model.RoutineStatus, model.State, model.Progress,model.Identifier);
                },
                onError: x => {
                    exception = x;
                    signal.Set();
                },
                onCompleted: () => signal.Set());

                routineExecutor.Start();
                signal.WaitOne();
                // Disposed once the wait returns, before any rethrow, so the event and
                // subscription are released on both the success and the error path.
                subscription.Dispose();
                signal.Dispose();

                if (exception != null)
                {
                    throw exception;
                }
            });
        }
        public void AddData(int status, int state, int progress,string identifier)
        {
            // Called from the worker-thread observer. Each call adds one row to StatusLines and rebinds
            // the list on the UI thread. Rows pile up across runs because StatusLines is never cleared.
            Device.BeginInvokeOnMainThread(() =>
            {
                list.ItemsSource = null;
                // For status 1, state 2, progress 50 and identifier "X" the row reads "R S = 1  S
                // = 2  P = 50Ide =X".
                StatusLines.Add("R S = " + status.ToString() + "  S = " + state.ToString() + "  P = " + progress.ToString()+"Ide ="+ identifier);
                list.ItemsSource = StatusLines;
            });
        }
    }
}
