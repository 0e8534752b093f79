/*
 * Runs one routine on a product node and shows its progress in two lists on this Xamarin.Forms
 * page. Starting builds a parameter monitoring operation from the routine's monitored parameters,
 * matching each key to a node of the physical product. The routine then runs on a pool thread,
 * which blocks until the executor's observable reports completion or an error. Each response
 * becomes a status line, and monitoring responses also add parameter value lines, with both lists
 * rebound on the main thread. Stopping calls Stop on the executor from the latest start, and a run
 * error is rethrown to the click handler, which logs it and shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Security.Users;
using Newtonsoft.Json;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Models;
using BeldaRen.ViewModels;

namespace BeldaRen.View.TestRoutins
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoutineExecutionPage : Views.BasePage
    {
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        /// <summary>
        /// Executor created by the most recent start; it is null until a start has begun, is
        /// assigned on a pool thread, and is read by the stop handler.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        /// <summary>
        /// Replaced with a new list at every monitored start, so values from earlier runs are
        /// dropped.
        /// </summary>
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Never cleared, so status lines from successive runs accumulate.
        /// </summary>
        public List<string> StatusLines { get; set; } = new List<string>();
        private int ij;
        StackLayout mainStack = new StackLayout
        {
            Spacing = 15,
            Orientation = StackOrientation.Vertical
        };
        public RoutineExecutionPage(IServiceFactory serviceFactory, Product product, IActivityScheduler activityScheduler, Routine routine, Node node, User user)
            : base(serviceFactory, product, user, null)
        {
            this.InitializeComponent(); // required for Xamarin Compiler
            this.routine = routine;
            this.activityScheduler = activityScheduler;
            this.node = node;
            parameterMonitoringEntry.Text = "P1EMX, P1EMX";

            this.IsScalarRoutine();
        }

        private bool IsScalarRoutine()
        {
            // True only for an integer scalar input value; any other value type, including null,
            // gives false.
            return this.routine.InputValue is Torronix.Apis.Domain.Parameters.Values.ScalarValue<int>;
        }

        private async void StartRoutineButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                this.Working = true;
                this.WorkingStatusText = $"Running routine {this.routine.Code}...";

                var parameterMonitoringOperation = new ParameterMonitoringOperation
                {
                    MonitoringInterval = 10,
                    ParameterCodes = new Dictionary<Node, List<string>>()
                };

                foreach (var item in this.routine.ParameterToMonitor)
                {
                    // First throws if no node id matches the key, and Add throws if two entries
                    // resolve to the same node; both cases end in the generic catch below.
                    parameterMonitoringOperation.ParameterCodes.Add(this.physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }
                // Awaiting returns to the UI context, so the alert and the finally block run on
                // the main thread.
                await this.StartRoutineWithMonitoring(parameterMonitoringOperation);
                await DisplayAlert("Routine completed", $"Routine '{this.routine.Code} {this.routine.Caption}' completed.", "OK");
            }
            catch (ParallelExecutionException pex)
            {
                serviceFactory.Log.Error(pex.ToString());
                // Joins the root message of each inner failure, so failures "A" and "B" show as "A
                // : B".
                await DisplayAlert("Routine execution error", string.Join(" : ", pex.Exceptions.Select(exception => exception.GetRootException().Message)), "OK");
            }
            catch (Exception ex)
            {
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine execution error", ex.Message, "OK");
            }
            finally
            {
                this.Working = false;
            }
        }

        private async void StopRoutineButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Before any start the executor is null and nothing is stopped; Working is cleared
                // at once, without waiting for the run to finish.
                this.routineExecutor?.Stop();
                this.Working = false;
            }
            catch (Exception ex)
            {
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        private Task StartRoutine()
        {
            return Task.Run(() =>
            {
                // Same blocking pattern as the monitored start, but responses are only collected
                // into a local list.
                this.routineExecutor = new RoutineExecutor(this.activityScheduler, "XW000002", this.routine.Code, this.routine.InputValue, this.node, serviceFactory.Log);
                // Lets the pool thread wait until either the error callback or the completion
                // callback fires.
                ManualResetEvent signal = new ManualResetEvent(false);
                Exception exception = null;
                var responses = new List<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse>();
                this.routineExecutor.Observable.Subscribe(response =>
                {
                    responses.Add(response);
                }, x =>
                {
                    exception = x;
                    signal.Set();
                }, () =>
                {
                    signal.Set();
                });
                this.routineExecutor.Start();
                // This blocks the pool thread, not the UI thread; if the observable never errors
                // or completes, the task never finishes.
                signal.WaitOne();
                signal.Dispose();
                if (exception != null)
                {
                    // Throwing inside Task.Run faults the returned task, so the awaiting click
                    // handler's catch receives the error.
                    throw exception;
                }
            });
        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                Parameters = new List<string>();
                RoutineDefinition routineDefinition = new RoutineDefinition
                {
                    RoutineCode = this.routine.Code,
                    RoutineInput = this.routine.InputValue,
                    Node = this.node
                };
                this.routineExecutor = new RoutineWithMonitoring(this.activityScheduler, "XW000002", (IRoutineDefinition)routineDefinition,serviceFactory.Log, (IParameterMonitoringOperation)parameterMonitoring);
                ManualResetEvent signal = new ManualResetEvent(false);
                Exception exception = null;
                var responses = new List<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse>();

                this.routineExecutor.Observable.Subscribe(response =>
                {
                    if (response is ParameterMonitoringResponse parameterResponse)
                    {
                        // Updates to the list control are posted to the main thread, because the
                        // control must only be changed there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Each monitored value becomes "code - value", for example "P1EMX - "
                            // followed by the formatted value.
                            Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));
                            // The same list instance is reassigned, so the source is cleared first
                            // to make the list show the new items.
                            parameterList.ItemsSource = null;
                            parameterList.ItemsSource = Parameters;
                        });
                    }
                    responses.Add(response);
                    // Round-trips every response through JSON to read its status, state, progress
                    // and identifier by property name, whatever the response type; properties a
                    // response lacks keep the model's defaults.
                    RoutineModel routineResponse = JsonConvert.DeserializeObject<RoutineModel>(JsonConvert.SerializeObject(response));
                    this.AddData(routineResponse.RoutineStatus, routineResponse.State, routineResponse.Progress, routineResponse.Identifier);
                }, x =>
                {
                    exception = x;
                    signal.Set();
                }, () =>
                {
                    signal.Set();
                });
                this.routineExecutor.Start();
                signal.WaitOne();
                signal.Dispose();
                if (exception != null)
                {
                    throw exception;
                }
            });
        }

        public void AddData(int status , int state , int progress, string identifier)
        {
            // May be called from the observable's callback thread, so the work is posted to the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                list.ItemsSource = null;
                // For example, status 1, state 2, progress 50 and identifier "R1" give "R S = 1  S
                // = 2  P = 50Ide =R1".
                StatusLines.Add("R S = " + status + "  S = "+ state + "  P = " + progress +"Ide ="+ identifier);
                list.ItemsSource = StatusLines;
            });
        }
    }
}
