/*
 * Runs one diagnostic routine on a vehicle node while it monitors a parameter on that node, lists
 * the monitored values live, and lets the operator close the result with Ok or Not Ok. The
 * constructor calls InitializeRoutine, which builds the routine description and reads the matching
 * node through the activity scheduler. StartRotine then builds the monitoring operation and awaits
 * StartRoutineWithMonitoring, which runs the executor on a worker thread and waits until the
 * executor's observable errors or completes. Status responses go to AddPreCondition, which shows
 * alerts on the main thread. The routineExecutor field is shared with every navigation handler,
 * and each of them stops it before leaving the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Models;
using BeldaRen.View.TestRoutins.UreaSprayTest;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.CompressionAndJacobBrake
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionAndJacobBrakeResultPage : BasePage
    {
        /// <summary>
        /// One scheduler serves both the node read and the routine run.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        private bool BackValue;

        private bool IsStop;

        /// <summary>
        /// Set in InitializeRoutine before the node read; node must be filled before
        /// StartRoutineWithMonitoring builds its definition.
        /// </summary>
        private Routine routine;
        private Node node;

        /// <summary>
        /// Stays null until StartRoutineWithMonitoring runs, so the null-conditional Stop calls
        /// elsewhere do nothing before a run has started.
        /// </summary>
        private IRoutineExecutor routineExecutor;

        public CompressionAndJacobBrakeResultPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct,
            Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;

            // InitializeRoutine is async void, so the constructor returns before the node read
            // finishes; its errors are caught and shown inside it.
            InitializeRoutine();
        }

        /// <summary>
        /// Replaced at the start of each run and appended on the main thread as monitoring values
        /// arrive.
        /// </summary>
        public List<string> Parameters { get; set; }
        public async void InitializeRoutine()
        {

            // The routine targets node 1/1/0 and monitors one parameter code on that same node;
            // StartRotine later matches this key to a physical product node by Id.
            routine = new Routine
            {
                Code = "R1DY7",
                Caption = "Fall Time Without VCB",
                InputValue = null,
                NodeId = new NodeNameId("1", "1", "0"),
                ParameterToMonitor = new Dictionary<NodeId, List<string>>
                                     {
                    {
                        new NodeNameId("1", "1", "0"), new List<string> { "P1UFL"}
                    }
                }
            };
            try
            {
                node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                // On a failed node read both buttons are enabled so the operator can leave, and
                // the routine is never started.
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
                await DisplayAlert("Routine execution error", e.Message, "OK");
                return;
            }
            StartRotine();

        }

        public async void StartRotine()
        {
            try
            {
                // Ok and Not Ok stay disabled while the test runs and are re-enabled when it
                // finishes or fails.
                btnNotOk.IsEnabled = false;
                btnOk.IsEnabled = false;
                Working = true;
                WorkingStatusText = "Test in progress....";
                var parameterMonitoring = new ParameterMonitoringOperation();
                parameterMonitoring.MonitoringInterval = 10;
                parameterMonitoring.ParameterCodes = new Dictionary<Node, List<string>>();
                // Each monitored key is resolved to the physical product node with the same Id;
                // First throws if none matches, and the general catch below reports it.
                foreach (var item in routine.ParameterToMonitor)
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)),
                        item.Value);

                // Completes only once the executor has finished or failed; a failure is rethrown
                // out of the task into these catches.
                await StartRoutineWithMonitoring(parameterMonitoring);
                Working = false;
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
                if (IsStop)
                {
                    IsStop = false;
                }

            }
            catch (ParallelExecutionException ex)
            {
                Working = false;
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
                routineExecutor?.Stop();
                Log.Error(ex.ToString());

                // Joins the root message of each inner exception, so failures "A" and "B" show as
                // "A : B".
                await DisplayAlert("Routine execution error",
                    string.Join(" : ", ex.Exceptions.Select(exception => exception.GetRootException().Message)),
                    "OK");
            }
            catch (Exception e)
            {
                Working = false;
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
                routineExecutor?.Stop();
                Log.Error(e.ToString());

                await DisplayAlert("Routine execution error", e.Message, "OK");
            }
            finally
            {
                // Working is cleared on every path, including after the alert in either catch.
                Working = false;
            }
        }




        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // Task.Run is needed because the body blocks on WaitOne, which would otherwise freeze
            // the UI thread.
            return Task.Run(() =>
            {
                BackValue = true;
                // A fresh list per run keeps values from an earlier run out of the display.
                Parameters = new List<string>();
                var routineDefinition = new RoutineDefinition
                {
                    RoutineCode = routine.Code,
                    RoutineInput = routine.InputValue,
                    Node = node
                };
                routineExecutor = new RoutineWithMonitoring(
                    activityScheduler,
                    "XW000002",
                    routineDefinition,
                    Log,
                    parameterMonitoring);

                // Released by the error callback or the completion callback, whichever comes
                // first.
                var signal = new ManualResetEvent(false);
                Exception exception = null;
                var responses = new List<IResponse>();
                routineExecutor.Observable.Subscribe(response =>
                {
                    if (response is ParameterMonitoringResponse parameterResponse)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)
                             ));
                            // The same list instance is reassigned, so ItemsSource is cleared
                            // first to make the list view refresh.
                            parameterList.ItemsSource = null;
                            parameterList.ItemsSource = Parameters;
                            var List = JsonConvert.SerializeObject(parameterResponse.MonitoringValues.Select(x => x.Key));
                        });


                    }

                    responses.Add(response);
                    // Responses are classified by substring of their JSON. Text containing
                    // "RoutineStatus" is read as a RoutineModel and reported as OnPreCondition.
                    // Otherwise, text containing "RoutineOutput" is read as a RootObject, and its
                    // StatusByte is reported as OnComplete with state and progress 0. A response
                    // containing both names takes the first branch.
                    var result = JsonConvert.SerializeObject(response);
                    if (result.Contains("RoutineStatus"))
                    {
                        RoutineModel statusModel = JsonConvert.DeserializeObject<RoutineModel>(result);
                        AddPreCondition(statusModel.RoutineStatus, statusModel.State, statusModel.Progress, "OnPreCondition");
                    }
                    else if (result.Contains("RoutineOutput"))
                    {
                        RootObject output = JsonConvert.DeserializeObject<RootObject>(result);
                        AddPreCondition(output.StatusByte, 0, 0, "OnComplete");
                    }
                }, x =>
                {
                    Working = false;
                    // The exception is kept here and rethrown after WaitOne, on the awaited task,
                    // so StartRotine's catches handle it.
                    exception = x;
                    signal.Set();
                }, () =>
                {
                    // The signal is set from the main thread, so the worker only resumes after the
                    // main thread has run this queued callback.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Working = false;
                        signal.Set();
                    });
                });
                routineExecutor.Start();

                signal.WaitOne();
                signal.Dispose();

                if (exception != null)
                {
                    throw exception;
                }
            });
        }

        /// <summary>
        /// The reader is given an empty NodeId list. It collects every batch it emits, waits for
        /// completion or error, and then picks the node whose Id matches as a string.
        /// </summary>
        private System.Threading.Tasks.Task<Node> ReadNodeFromVehicle(IActivityScheduler activityScheduler,
            NodeId nodeId)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var reader = new NodeReader(activityScheduler, Log, new List<NodeId>(),
                        NodeProperties.AllAdministrativeSensorChoices);
                    var nodes = new List<Node>();
                    Exception exception = null;
                    // Released by either the error or the completion callback; each OnNext batch
                    // is added to nodes first.
                    var autoReset = new AutoResetEvent(false);
                    reader.Observable.Subscribe(x => { nodes.AddRange(x); },
                      ex =>
                      {
                          exception = ex;
                          autoReset.Set();
                      },
                      () => { autoReset.Set(); });

                    reader.ExecuteAsync();
                    autoReset.WaitOne();
                    autoReset.Dispose();
                    if (exception != null) throw exception;

                    // Ids are compared through ToString, so two Id objects match when their text
                    // is equal.
                    var node = nodes.FirstOrDefault(n => n.NodeId.Id.ToString() == nodeId.Id.ToString());
                    if (node == null) throw new Exception("Node " + nodeId.Id + " not found in the product.");

                    return node;
                }
                catch (Exception)
                {
                    // Every failure, including a missing node, is passed on to the caller, which
                    // reports it and does not start the routine.
                    throw;
                }
            });
        }

        /// <summary>
        /// Stops any running routine and returns to the previous page.
        /// </summary>
        private void btnOk_Clicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            Navigation.PopAsync();
        }

        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {


            // The alert is awaited, so the routine keeps running until the operator dismisses it.
            await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
            routineExecutor?.Stop();
            Navigation.PopAsync();
        }

        private void BtnBackClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            Navigation.PopAsync();
        }

        /// <summary>
        /// Each pass removes the page just below this one. With seven pages on the stack, the
        /// passes remove pages 5, 4, 3, 2 and 1, leaving the first page and this one, and PopAsync
        /// then returns to the first page.
        /// </summary>
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            for (int i = 1; i < 6; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }

            Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            // Four passes instead of five. With six pages on the stack, the passes remove pages 4,
            // 3, 2 and 1 before the pop.
            for (int i = 1; i < 5; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }




        /// <summary>
        /// Maps a status code to an alert on the main thread. Codes 8, 10, 14 and 15 also stop the
        /// executor and clear Working. Codes 1 and 45 only alert, and codes not listed are ignored.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Status 0 counts as success only for OnComplete; a status 0 from an
                // OnPreCondition event shows nothing.
                if (status == 0 && eventType == "OnComplete")
                {
                    DisplayAlert("Alert", "Test Completed successfully.", "Ok");
                }
                else
                if (status == 1)
                {
                    DisplayAlert("Alert", "Test Stopped.", "Ok");
                }
                else if (status == 8)
                {
                    DisplayAlert("Error", "Vehicle moving", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                }
                else
                if (status == 10)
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
                else if (status == 45)
                {
                    DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again \n 2.Look for reason that will negatively affect normal warming of the system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
            });
        }
    }
}
