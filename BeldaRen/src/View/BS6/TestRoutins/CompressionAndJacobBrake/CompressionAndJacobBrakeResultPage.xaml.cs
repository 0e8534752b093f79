/*
 * Runs one vehicle routine and shows its monitored results on the page. On construction it picks a
 * routine by test type, reads the target node from the vehicle, and then starts the routine with
 * parameter monitoring. The routine runs on a background task that blocks on a wait handle until
 * the executor's observable completes or fails, and each response is passed to the main thread.
 * Monitoring responses add "code - value" strings to Parameters, while other responses read the
 * newest entries back to update the bound engine speed and compression brake status and then turn
 * the routine's status code into an alert. The buttons stop the executor and pop one or more pages
 * off the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.TestRoutins.UreaSprayTest;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CompressionAndJacobBrake
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionAndJacobBrakeResultPage : BasePage
    {

        //*** Internals ***//
        
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// Changed only on the main thread, with one "code - value" string per monitored value; it
        /// is recreated empty at each run and read back to find the latest P1E1L and P1FQX
        /// readings.
        /// </summary>
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Chooses the routine setup in InitializeRoutine, where "DriveTest" and "EngineRunning"
        /// are the two values handled.
        /// </summary>
        private string TestType = string.Empty;
        /// <summary>
        /// Set in InitializeRoutine before StartRotine reads its ParameterToMonitor, Code and
        /// InputValue.
        /// </summary>
        private Routine routine;
        /// <summary>
        /// Replaced by the node read from the vehicle, and that node goes into the
        /// RoutineDefinition.
        /// </summary>
        private Node node;
        /// <summary>
        /// Created anew for each run; the buttons and AddPreCondition stop it with null-conditional
        /// calls, so a stop before any run has started does nothing.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        private bool BackValue;
        private bool IsStop;
        private int Count;
        /// <summary>
        /// Scratch values for parsing a Parameters entry: full_value holds the entry and value its
        /// space-separated tokens, where index 2 is the reading.
        /// </summary>
        private string[] value = new string[3];
        private string full_value = string.Empty;
        /// <summary>
        /// Shown until the first P1E1L reading replaces it.
        /// </summary>
        private string _engineSpeedValue = "0.00";
        private string _compressionBreakStatus = "Inactive";
        private Color _compressionBreakColor = Color.Red;
        private bool _buttonStatus = true;
        private bool _waitVisible = true;
        
        /// <summary>
        /// Each of these properties raises OnPropertyChanged with its own name, and because
        /// BindingContext is the page itself this refreshes the XAML bindings; the setters are
        /// called from main-thread callbacks.
        /// </summary>
        public string EngineSpeedValue 
        {
            get { return _engineSpeedValue; }
            set 
            { 
                _engineSpeedValue = value; 
                OnPropertyChanged("EngineSpeedValue"); 
            }
        }
        
        /// <summary>
        /// Changes together with CompressionBreakColor: "Active" goes with green and "Inactive"
        /// with red.
        /// </summary>
        public string CompressionBreakStatus 
        {
            get { return _compressionBreakStatus; }
            set 
            { 
                _compressionBreakStatus = value; 
                OnPropertyChanged("CompressionBreakStatus"); 
            }
        }
        
        public Color CompressionBreakColor 
        {
            get { return _compressionBreakColor; }
            set 
            { 
                _compressionBreakColor = value; 
                OnPropertyChanged("CompressionBreakColor"); 
            }
        }
        
        public bool ButtonStatus 
        {
            get { return _buttonStatus; }
            set 
            { 
                _buttonStatus = value; 
                OnPropertyChanged("ButtonStatus"); 
            }
        }
        
        public bool WaitVisible 
        {
            get { return _waitVisible; }
            set 
            { 
                _waitVisible = value; 
                OnPropertyChanged("WaitVisible"); 
            }
        }
        
        /// <summary>
        /// InitializeRoutine is async void, so the constructor returns before the node has been
        /// read or the routine started.
        /// </summary>
        public CompressionAndJacobBrakeResultPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Node node, User user, string TestType)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {

            InitializeComponent();
            BindingContext = this;
            this.activityScheduler = activityScheduler;
            this.node = node;
            this.TestType = TestType;
            ButtonStatus = true;
            InitializeRoutine();
        }

        //*** Controller ***//

        public async void InitializeRoutine()
        {
            Routine routine = null;
            // Both test types run routine R1AHF on node 1/1/0 and differ only in what is
            // monitored: DriveTest watches P1E1L alone, and EngineRunning adds P1FQX, which drives
            // the compression brake status.
            if (TestType.Equals("DriveTest"))
            {
                routine = new Routine
                {
                    Code = "R1AHF", //Fall Time Without VCB
                    Caption = "Fall Time Without VCB",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                {
                    { new NodeNameId("1", "1", "0"), new List<string> { "P1E1L" } }
                }
                };
            }
            else if (TestType.Equals("EngineRunning"))
            {
                routine = new Routine
                {
                    Code = "R1AHF", //Fall Time Without VCB
                    Caption = "Fall Time Without VCB",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                {
                    { new NodeNameId("1", "1", "0"), new List<string> { "P1FQX", "P1E1L" } }
                }
                };
            }
            
            // Stored so that StartRotine and StartRoutineWithMonitoring use the same routine.
            this.routine = routine;

            // ReadNodeFromVehicle returns null on any failure, including a missing node. The
            // routine is then not started.
            this.node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
            if (this.node == null)
            {
                return;
            }

            // Not awaited; being async void, StartRotine reports its own errors through its catch
            // blocks.
            StartRotine();
        }

        public async void StartRotine()
        {
            try
            {
                // The button stays disabled until the routine completes, fails, or an exception is
                // caught below.
                ButtonStatus = false;
                Working = true;
                WorkingStatusText = "Test in progress....";
                var parameterMonitoring = new ParameterMonitoringOperation
                {
                    MonitoringInterval = 10,
                    ParameterCodes = new Dictionary<Node, List<string>>()
                };

                foreach (var item in routine.ParameterToMonitor)
                {
                    // Each key is the physical product's node whose Id matches the routine's
                    // NodeId; First throws if the product has no such node, and the general catch
                    // below handles that.
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }
                WaitVisible = true;
                // Awaiting the background task keeps the UI thread free, and an error from the
                // executor's error callback is rethrown from that task into the catch blocks here.
                await StartRoutineWithMonitoring(parameterMonitoring);
               
                Working = false;

                if (IsStop == true)
                {
                    IsStop = false;
                }
                
            }
            catch (ParallelExecutionException ex)
            {
                WaitVisible = Working = false;
                ButtonStatus = true;
                routineExecutor?.Stop();
                Log.Error(ex.ToString());
                // Joins the root message of every inner exception with " : ", so two failures "A"
                // and "B" appear as "A : B".
                await DisplayAlert("Routine execution error", string.Join(" : ", ex.Exceptions.Select(exception => exception.GetRootException().Message)), "OK");
            }
            catch (Exception exception)
            {
                WaitVisible = Working = false;
                ButtonStatus = true;
                routineExecutor?.Stop();
                Log.Error(exception.ToString());
                await DisplayAlert("Routine execution error", exception.Message, "OK");
            }
            finally
            {
                // Runs after success and after either catch, so the wait indicator is hidden even
                // when no non-monitoring response arrived.
                WaitVisible = Working = false;
            }
        }


        /// <summary>
        /// Runs the routine on a pool thread and finishes only when the executor's observable
        /// signals completion or error. Both callbacks set a ManualResetEvent that the task blocks
        /// on, and a stored error is rethrown so the awaiting caller sees it.
        /// </summary>
        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                BackValue = true;
                Parameters = new List<string>();

                RoutineDefinition routineDefinition = new RoutineDefinition() { RoutineCode = routine.Code, RoutineInput = routine.InputValue, Node = node };
                // A new executor per run replaces the field, so the stop calls elsewhere act on
                // the latest run.
                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, Log, parameterMonitoring);
                var signal = new ManualResetEvent(false);
                Exception exception = null;
                var responses = new List<IResponse>();
                routineExecutor.Observable.Subscribe(response =>
                {
                    Count++;
                    if (response is ParameterMonitoringResponse parameterResponse)
                    {
                        // Additions are queued to the main thread, which is also the thread that
                        // later reads Parameters, so the list is not changed from the executor's
                        // thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Each monitored value becomes "code - value"; if ValueToString
                            // returns "850" for P1E1L, the entry is "P1E1L - 850".
                            Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));
                        });
                    }
                    else
                    {
                        responses.Add(response);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            WaitVisible = false;
                            // Uses the newest P1E1L entry: splitting "P1E1L - 850" on spaces gives
                            // "P1E1L", "-" and "850", so index 2 is the reading, and a value with
                            // its own spaces keeps only its first word.
                            full_value = Parameters.LastOrDefault(x => x.Contains("P1E1L"));
                            if (full_value != null)
                            {
                                value = full_value.Split(' ');
                                EngineSpeedValue = value[2];
                                Working = false;
                            }

                            full_value = Parameters.LastOrDefault(x => x.Contains("P1FQX"));
                            if (!string.IsNullOrEmpty(full_value))
                            {

                                value = full_value.Split(' ');
                                Console.WriteLine(value[2] ?? "");
                                // The test for "rue" matches both "True" and "true"; any other
                                // value, including "False", shows Inactive in red.
                                if (value[2].Contains("rue"))
                                {
                                    CompressionBreakColor = Color.Green;
                                    CompressionBreakStatus = "Active";
                                }
                                else
                                {
                                    CompressionBreakColor = Color.Red;
                                    CompressionBreakStatus = "Inactive";
                                }

                                Working = false;
                            }
                        });
                        // The JSON text decides the branch, not the response's type: text with
                        // "RoutineStatus" is read as a status update, and otherwise text with
                        // "RoutineOutput" is read as the final output, whose StatusByte is checked
                        // as a completion.
                        string jsonString = JsonConvert.SerializeObject(response);
                        if (jsonString.Contains("RoutineStatus"))
                        {
                            var _routinemodel = JsonConvert.DeserializeObject<BeldaRen.Model.RoutineModel.RoutineModel>(jsonString);

                            Device.BeginInvokeOnMainThread(() => Console.WriteLine("$$OutputValue$$ :  "+Parameters.LastOrDefault()));
                            
                            // State and progress are passed on, but AddPreCondition branches only
                            // on status and event type.
                            AddPreCondition(_routinemodel.RoutineStatus, _routinemodel.State, _routinemodel.Progress, "OnPreCondition");


                        }
                        else if (jsonString.Contains("RoutineOutput"))
                        {
                            var _routinemodel = JsonConvert.DeserializeObject<BeldaRen.View.TestRoutins.UreaSprayTest.RootObject>(jsonString);
                            // Zeros fill state and progress, which the final output does not
                            // supply here.
                            AddPreCondition(_routinemodel.StatusByte, 0, 0, "OnComplete");
                        }
                    }
                }, x =>
                {
                    // This error callback runs on the executor's thread, not on the main thread,
                    // so these bound properties are set through the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Working = false;
                        ButtonStatus = true;
                    });
                    // The error is stored before the signal, so the waiting task sees it once
                    // WaitOne returns.
                    exception = x;
                    signal.Set();
                }, () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ButtonStatus = true;
                        Working = false;
                        // Here the signal is set inside the main-thread callback, so the task ends
                        // only after the button and Working have been reset.
                        signal.Set();
                    });
                });
                routineExecutor.Start();
                // Wait for the end of routine execution
                signal.WaitOne();
                if (exception != null)
                {
                    throw exception;
                }
            });
        }
        
        
        /// <summary>
        /// Reads nodes from the vehicle on a pool thread and returns the one whose Id, compared as
        /// text, matches nodeId. The reader gets an empty node list and NodeProperties.FlashScreen;
        /// its observable adds each batch to nodes, and the AutoResetEvent is set on completion or
        /// error.
        /// </summary>
        private Task<Node> ReadNodeFromVehicle(IActivityScheduler activityScheduler, NodeId nodeId)
        {
            return Task.Run(() =>
            {
                try
                {
                    var nodeReader = new NodeReader(activityScheduler, Log, new List<NodeId>(), NodeProperties.FlashScreen);
                    var nodes = new List<Node>();
                    Exception exception = null;
                    AutoResetEvent autoReset = new AutoResetEvent(false);
                    nodeReader.Observable.Subscribe(x => nodes.AddRange(x), ex =>
                    {
                        exception = ex;
                        autoReset.Set();
                    }, () =>
                    {
                        autoReset.Set();
                    });
                    nodeReader.ExecuteAsync();
                    autoReset.WaitOne();
                    if (exception != null)
                    {
                        throw exception;
                    }
                    // Get the right node by its id
                    var myNode = nodes.FirstOrDefault(node => node.NodeId.Id.ToString().Equals(nodeId.Id.ToString()));
                    if (myNode == null)
                    {
                        // This is caught below like any read error, so the caller receives null.
                        throw new Exception("Node " + nodeId.Id + " not found in the product.");
                    }
                    return myNode;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                    // The alert is queued to the main thread and not awaited, so null is returned
                    // at once.
                    Device.BeginInvokeOnMainThread(() => DisplayAlert("Routine execution error", ex.Message, "OK"));
                    return null;
                }
            });
        }


        /// <summary>
        /// Removes the four pages just below this one and then pops, going back five pages in all.
        /// With a stack A B C D E F G and G current, F, E, D and C are removed and the pop lands on
        /// B, so the stack needs at least six pages.
        /// </summary>
        private void btnOk_Clicked(object sender, EventArgs e)   //OK Button
        {
            routineExecutor?.Stop();
            for (int i = 1; i < 5; i++)

            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        private async void btnNotOk_Clicked(object sender, EventArgs e)// Not Ok Button
        {
            // The alert is awaited, so the routine keeps running until the user dismisses it.
            await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
            routineExecutor?.Stop();
            Navigation.PopAsync();
        }

        private void BtnBackClicked(object sender, EventArgs e)
        {
            // Back stops the routine, like Ok, Not Ok and Exit.
            routineExecutor?.Stop();
            Navigation.PopAsync();
        }

        /// <summary>
        /// Removes five pages below this one before the pop, one more than Ok and Exit, so it goes
        /// back six pages and needs at least seven on the stack.
        /// </summary>
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            //exit from test rotines
            routineExecutor?.Stop();
            for (int i = 1; i < 6; i++)

            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        /// <summary>
        /// Goes back the same five pages as Ok.
        /// </summary>
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            for (int i = 1; i < 5; i++)

            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        //Identify error and give alert
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {


            // Turns the status code into an alert on the main thread. Status 0 counts as success
            // only for "OnComplete"; 1 reports a stop for either event type; 8, 10, 14 and 15
            // report an unmet condition, stop the executor and clear Working; 45 gives warm-up
            // advice without stopping; other codes show nothing. DisplayAlert is not awaited, so
            // the stop runs while the alert is still open.
            Device.BeginInvokeOnMainThread(() =>
                        {


                            if (status == 0 && eventType == "OnComplete")
                            {
                                DisplayAlert("Alert", "Test Completed successfully.", "Ok");

                            }
                            else if (status == 1)
                            {
                                DisplayAlert("Alert", "Test Stopped.", "Ok");


                            }
                            else if (status == 8)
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
                            else if (status == 45)
                            {

                                DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again \n 2.Look for reason that will negatively affect normal warming of the system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");

                            }
                        });

        }

    }
}
