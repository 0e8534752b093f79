/*
 * Runs one routine on a device node and shows the values of chosen parameters while it runs. The
 * constructor fills the label and, for integer scalar input, pre-fills the value entry. The start
 * handler rebuilds the input and the monitoring set from the entries, then awaits a background
 * task that subscribes to an executor's observable and blocks until that stream completes or
 * fails. A failure is rethrown into the handler, which logs it and shows an alert. The executor is
 * kept in a field so the stop handler can stop the run in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoutineExecutionPage : BasePage
    {
        private readonly Routine          routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node               node;

        /// <summary>
        /// Replaced by each start; null before the first start, so stopping then does nothing.
        /// </summary>
        private IRoutineExecutor routineExecutor;

        /// <summary>
        /// Replaced by a new list at the start of each monitored run, appended to on the main
        /// thread and bound to the parameter list view.
        /// </summary>
        public List<string> Parameters { get; set; }

        public RoutineExecutionPage(IServiceFactory serviceFactory, Product product, Product physicalProduct, IActivityScheduler activityScheduler, Routine routine, Node node, Torronix.Apis.Security.Users.User user)
                : base(serviceFactory, product, user, physicalProduct)
        {
            InitializeComponent();

            this.routine           = routine;
            this.activityScheduler = activityScheduler;
            this.node              = node;

            routineLabel.Text = $"{routine.Code} {routine.Caption} on node {node.NodeId}";

            // With the entry empty, no parameter codes are monitored on this node unless the user
            // types some.
            parameterMonitoringEntry.Text = "";

            if (IsScalarRoutine())
            {
                scalarValueEntry.IsVisible = true;
                // The cast cannot fail here because the input was just checked to be an integer
                // scalar.
                scalarValueEntry.Text = (routine.InputValue as ScalarValue<int>)?.Value.ToString();
            }
        }

        private bool IsScalarRoutine()
        {
            return routine.InputValue is ScalarValue<int>;
        }

        private async void StartRoutineButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                Working           = true;
                WorkingStatusText = "Running routine " + routine.Code + "...";

                // Empty text keeps the current input. Non-numeric text makes int.Parse throw,
                // which the general catch below logs and shows. The parsed value is stored on the
                // routine itself, so it stays for later runs.
                if (IsScalarRoutine() && !string.IsNullOrEmpty(scalarValueEntry.Text))
                {
                    routine.InputValue = new ScalarValue<int>(int.Parse(scalarValueEntry.Text), "uint", "Unit_4");
                }

                // The parameters named in the entry are monitored on the routine's node.
                routine.ParameterToMonitor[node.NodeId] = parameterMonitoringEntry.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // The codes are keyed by the physical product's Node objects, looked up by id
                // below.
                var parameterMonitoring = new ParameterMonitoringOperation
                {
                        MonitoringInterval = 10,
                        ParameterCodes     = new Dictionary<Node, List<string>>()
                };
                foreach (var item in routine.ParameterToMonitor)
                {
                    // First throws if no physical node has the entry's id. Add throws if two
                    // entries resolve to the same physical node.
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }
                // The await resumes on the page's context, so the completion alert appears only
                // after the routine has finished.
                await StartRoutineWithMonitoring(parameterMonitoring);

                await DisplayAlert("Routine completed", $"Routine '{routine.Code} {routine.Caption}' completed.", "OK");
            }
            catch (ParallelExecutionException ex)
            {
                ServiceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine execution error", string.Join(" : ", ex.Exceptions.Select(exception => exception.GetRootException().Message)), "OK");
            }
            catch (Exception ex)
            {
                ServiceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine execution error", ex.Message, "OK");
            }
            finally
            {
                // Clears the busy state after success and failure alike.
                Working = false;
            }
        }

        private async void StopRoutineButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                routineExecutor?.Stop();
                // The start handler's finally clears the busy state again once its task ends.
                Working = false;
            }
            catch (Exception ex)
            {
                ServiceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        private Task StartRoutine()
        {
            // Task.Run keeps the blocking wait below off the UI thread.
            return Task.Run(() =>
            {
                routineExecutor = new RoutineExecutor(activityScheduler, "XW000002", routine.Code, routine.InputValue, node, ServiceFactory.Log);

                // The event ties the observable's end to this thread: both the error and the
                // completion callbacks set it, and the error is kept so it can be rethrown.
                var signal    = new ManualResetEvent(false);
                Exception ex  = null;
                var responses = new List<IResponse>();
                routineExecutor.Observable.Subscribe(response => responses.Add(response),
                                                     x =>
                                                     {
                                                         ex = x;
                                                         signal.Set();
                                                     },
                                                     () => { signal.Set(); });

                // The handlers are attached before the executor is started.
                routineExecutor.Start();
                signal.WaitOne();
                if (ex != null)
                {
                    // Rethrowing inside the task makes the awaiting handler receive this
                    // exception.
                    throw ex;
                }
            });
        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                // A new list per run drops values shown by an earlier run.
                Parameters = new List<string>();

                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", new RoutineDefinition { RoutineCode = routine.Code, RoutineInput = routine.InputValue, Node = node }, ServiceFactory.Log, parameterMonitoring);

                var signal    = new ManualResetEvent(false);
                Exception ex  = null;
                var responses = new List<IResponse>();
                routineExecutor.Observable.Subscribe(response =>
                                                     {
                                                         var parameterResponse = response as ParameterMonitoringResponse;
                                                         if (parameterResponse != null)
                                                         {
                                                             // The list and the list view are only touched on the
                                                             // main thread.
                                                             Device.BeginInvokeOnMainThread(() =>
                                                                                            {
                                                                                                // Each monitored value becomes one text line, the
                                                                                                // parameter code then the formatted value.
                                                                                                Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => $"{x.Key.ParameterCode} - {ParameterItem.ValueToString(x.Value.Value)}"));
                                                                                                // A plain List raises no change notifications, so
                                                                                                // clearing ItemsSource first makes the view read the
                                                                                                // list again.
                                                                                                parameterList.ItemsSource = null;
                                                                                                parameterList.ItemsSource = Parameters;
                                                                                            });
                                                         }

                                                         // Responses of every kind are collected, parameter
                                                         // updates included.
                                                         responses.Add(response);
                                                     },
                                                     x =>
                                                     {
                                                         ex = x;
                                                         signal.Set();
                                                     },
                                                     () => { signal.Set(); });

                routineExecutor.Start();
                signal.WaitOne();
                if (ex != null)
                {
                    throw ex;
                }
            });
        }
    }
}
