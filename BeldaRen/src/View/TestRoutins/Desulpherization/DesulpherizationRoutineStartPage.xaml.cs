/*
 * Runs a routine on a product node from a page with Start/Stop, OK, Not OK, back and exit
 * controls, and shows live monitored parameter values while it runs. The start handler builds a
 * monitoring request from the routine's parameter map and passes it to StartRoutineWithMonitoring.
 * That method runs the executor on a pool thread, blocks until its observable errors or completes,
 * and rethrows any error to the awaiting handler. Each response is either a parameter sample,
 * copied into ParameterList on the main thread, or a status or output message, which
 * AddPreCondition turns into button state and an alert text. The exit handlers stop the executor
 * and drop the two pages beneath this one before popping back.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Models;
using BeldaRen.View.BS6;
using BeldaRen.View.BS6.LiveParameter;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IResponse = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse;
using BeldaRen.View.BS6.TestRoutins.DPFRegeneration;
using BeldaRen.ViewModels;
using Torronix.ApciPlus.ApciOnlineStorage;
using System.Threading.Tasks;

namespace BeldaRen.View.TestRoutins.Desulpherization
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesulpherizationRoutineStartPage : BasePage
    {
        /// <summary>
        /// Routine whose Code, InputValue and ParameterToMonitor drive each run; it is set once by
        /// the constructor.
        /// </summary>
        private Routine routine;
        private readonly Torronix.Apis.Domain.Products.Product _product;
        /// <summary>
        /// Handed to every new executor that StartRoutineWithMonitoring creates.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        private readonly Torronix.Apis.Domain.Products.Node node;
        private int RoutineTime;
        private bool showFirstTimeSms;
        /// <summary>
        /// Chooses which branch the start button takes: false starts a run, true stops it. It is
        /// set true once the run is launched, and reset by the stop branch, the error path and an
        /// OnComplete status.
        /// </summary>
        private bool TestRunning;
        /// <summary>
        /// Replaced on every start and null until the first one, which is why every stop call uses
        /// the null-conditional operator.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        private int ij;
        /// <summary>
        /// Replaced with an empty list at the start of each run, then appended to on the main
        /// thread with "code - value" lines from each sample.
        /// </summary>
        public List<string> Parameters { get; set; }
        public List<string> StatusLines { get; set; } = new List<string>();
        /// <summary>
        /// Backing field for ParameterList; the constructor replaces it through the property
        /// setter.
        /// </summary>
        private List<ParameterClass> parameterList = new List<ParameterClass>();


        /// <summary>
        /// Stores the routine, scheduler and target node and seeds the five rows of ParameterList;
        /// the remaining arguments go to the base page constructor.
        /// </summary>
        public DesulpherizationRoutineStartPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct,
         Torronix.Apis.Domain.Products.Product physicalProduct, Routine _routine, Torronix.Apis.Domain.Products.Node node, Torronix.Apis.Security.Users.User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            this.node = node;
            // Rows are matched to incoming samples by ParametersID alone. Values starts empty and
            // is filled by the monitoring callback, and Description and KeyName are passed to the
            // value formatter.
            ParameterList = new List<ParameterClass>()
        {
             new ParameterClass() { Description = "Engine Speed", ECUType = "EMS", NodeType = null, ParametersID = "P1E1L", Unit = "Deg.C", Values = "", KeyName = "EGT11" },
             new ParameterClass() { Description = "[1]-Nox concentration bank1 sensor1", ECUType = "EMS", NodeType = null, ParametersID = "P1J6L", Unit = "ppm", Values = "", KeyName = "NOX11" },
             new ParameterClass() { Description = "[1]-Engine coolant temperature 1", ECUType = "EMS", NodeType = null, ParametersID = "P1E18", Unit = "Deg.C", Values = "", KeyName = "Temp1" },
            new ParameterClass() { Description = "Output Torque (EMS)", ECUType = "EMS", NodeType = null, ParametersID = "P1FVQ", Unit = "Nm", Values = "", KeyName = "" },
             new ParameterClass() { Description = "Exhuast temperature BSIV", ECUType = "ACM", NodeType = null, ParametersID = "P1KNJ", Unit = "Deg .C", Values = "", KeyName = "EGT11" },

        };
        }

        /// <summary>
        /// Assigning a whole new list raises a change notification so bindings pick it up; rows
        /// changed in place do not go through this setter.
        /// </summary>
        public List<ParameterClass> ParameterList
        {
            get { return parameterList; }
            set
            {
                parameterList = value;
                OnPropertyChanged("ParameterList");
            }
        }
        /// <summary>
        /// Toggles on TestRunning. During a start the handler awaits the routine task until the run
        /// ends. A second click still works, because the await hands the UI thread back and
        /// TestRunning is already true, so that click takes the stop branch.
        /// </summary>
        async void BtnStart_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!TestRunning)
                {
                    // Start branch: the stop grid and the busy text with the routine code are
                    // shown before anything is sent.
                    grdStop.IsVisible = true;
                    Working = true;
                    WorkingStatusText = "Running routine " + routine.Code + "...";

                    // MonitoringInterval is passed as 10 with no unit stated here; ParameterCodes
                    // maps each node to the parameter codes to sample on it.
                    var parameterMonitoring = new ParameterMonitoringOperation
                    {
                        MonitoringInterval = 10,
                        ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>()
                    };


                    foreach (var item in routine.ParameterToMonitor)
                    {
                        // Routine keys carry only a node id, so each is resolved to the node of
                        // the physical product with the same id. First throws if none matches, and
                        // the catch below then resets the page and shows the message.
                        parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                    }

                    // The button switches to "Stop" straight away. The routine task is awaited
                    // after that, so failures raised inside it reach this handler's catch.
                    var routineTask = StartRoutineWithMonitoring(parameterMonitoring);

                    btnStart.Text = "Stop";
                    TestRunning = true;
                    await routineTask;

                }
                else
                {
                    // Stop branch: only the button, flag and stop grid are reset here; Working is
                    // cleared later by the completion callback or a status message.
                    btnStart.Text = "Start";
                    TestRunning = false;
                    grdStop.IsVisible = false;
                    routineExecutor?.Stop();
                }
            }
            catch (Exception ex)
            {
                // On any failure the executor is stopped, the busy indicator is cleared and the
                // button starts the routine again before the alert is shown.
                routineExecutor?.Stop();
                Working = false;
                btnStart.Text = "Start";
                TestRunning = false;
                // The full exception text, stack trace included, goes to the log; only the message
                // is shown to the user.
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Returns a task that runs the whole routine on a thread-pool thread and finishes only
        /// when the executor's observable reports an error or completes. An error is rethrown
        /// there, so the task faults and the awaiting click handler receives it.
        /// </summary>
        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                Parameters = new List<string>();


                var routineDefin = new RoutineDefinition
                {
                    RoutineCode = routine.Code,
                    RoutineInput = routine.InputValue,
                    Node = node
                };

                // A new executor is created per run and kept in the field so the stop, exit and
                // navigation handlers can reach it; the string code and the default final argument
                // are passed through as given.
                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefin, serviceFactory.Log, parameterMonitoring, default);
                // Blocks the pool thread until a terminal callback runs; without it the task would
                // finish at once and the start handler would not wait for the routine.
                var signal = new System.Threading.ManualResetEvent(false);
                // Written by the error callback and read after WaitOne returns.
                Exception exception = null;

                // Three callbacks are given: one per response, one for an error and one for
                // completion. Both terminal callbacks set the signal, so the wait ends either way.
                routineExecutor.Observable.Subscribe(response =>
                {
                    var parameterResponse = response as ParameterMonitoringResponse;
                    if (parameterResponse != null)
                    {
                        try
                        {
                            // Sample handling is posted to the main thread because it touches
                            // Parameters, the ParameterList rows and the Working flag that the UI
                            // shows.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Each sample becomes a "code - value" line formatted by
                                // ParameterItem.
                                Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));

                                // A second post, queued from the main thread, appends the same
                                // samples formatted by LiveParameterItem and then updates the
                                // table rows.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + LiveParameterItem.ValueToString(x.Value.Value, "", "")));

                                    // Only the first ParameterList.Count values are taken, five
                                    // with the seeded list, and they are walked in reverse. If
                                    // seven values arrive, values one to five are used, fifth
                                    // first. Each value updates every row whose ParametersID
                                    // equals its parameter code, and a code missing from the list
                                    // changes nothing.
                                    foreach (var seItem in parameterResponse.MonitoringValues.Take(ParameterList.Count).Reverse())
                                    {
                                        IEnumerable<ParameterClass> filterData = ParameterList.Where(x => x.ParametersID == seItem.Key.ParameterCode);
                                        if (filterData != null)
                                        {
                                            foreach (var item in filterData)
                                            {
                                                // For this code the formatted text is parsed as an
                                                // invariant-culture number, and double.Parse throws
                                                // if it is not numeric. A value above 25000 is shown
                                                // as 0, so "30000" becomes "0". Otherwise the number
                                                // is written back with Convert.ToString, which uses
                                                // the current culture.
                                                if (item.ParametersID == "P1RJT")
                                                {
                                                    item.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double d = double.Parse(item.Values, CultureInfo.InvariantCulture);
                                                    if (d > 25000)
                                                    {
                                                        item.Values = "0";
                                                    }
                                                    else
                                                    {
                                                        item.Values = Convert.ToString(d);
                                                    }
                                                }
                                                else if (item.ParametersID == "P1E18")
                                                {
                                                    // The other codes, the final catch-all included,
                                                    // format through LiveParameterItem.ValueToString
                                                    // with the row's Description and KeyName.
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                }
                                                else if (item.ParametersID == "P1KNJ")
                                                {
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                }
                                                else if (item.ParametersID == "P1J6L")
                                                {
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                }
                                                else { item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName); }
                                            }
                                        }
                                    }
                                    // Working is cleared after each sample, so the busy indicator
                                    // is hidden once live values arrive.
                                    Working = false;
                                });
                                Working = false;
                            });


                        }
                        catch (Exception ex)
                        {
                            //ignored
                        }
                    }

                    // Every response, samples included, is also serialized to JSON and classified
                    // by substring. The checks run in order, so JSON containing both names counts
                    // as a status, and any parsing failure is ignored.
                    try
                    {
                        var content = JsonConvert.SerializeObject(response);
                        if (content.Contains("RoutineStatus"))
                        {
                            // Status messages forward RoutineStatus, State and Progress as a
                            // precondition event.
                            RoutineModel statusModel = JsonConvert.DeserializeObject<RoutineModel>(content);
                            AddPreCondition(statusModel.RoutineStatus, statusModel.State, statusModel.Progress, "OnPreCondition");
                        }
                        else if (content.Contains("RoutineOutput"))
                        {
                            // Output messages are read through the NOx test model, and only
                            // StatusByte is forwarded as the completion event, with state and
                            // progress as 0.
                            var result = JsonConvert.DeserializeObject<BeldaRen.Model.NOxConversionTest.NOxConversionTestModel>(content);
                            AddPreCondition(result.StatusByte, 0, 0, "OnComplete");
                        }
                        else
                        {
                            var result = JsonConvert.DeserializeObject<BeldaRen.Model.CompressionTestM.CompressionTestModel>(content);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }, x =>
                {
                    // Error callback: keeps the exception for the rethrow after WaitOne, then
                    // releases the wait.
                    exception = x;
                    signal.Set();
                }, () =>
                {
                    // Completion callback: clears the busy flag, stops the executor and releases
                    // the wait.
                    Working = false;
                    routineExecutor?.Stop();
                    signal.Set();
                });

                // Subscribing first means the handlers are attached before the executor begins.
                routineExecutor.Start();
                // WaitOne has no timeout, so the task ends only when the observable errors or
                // completes.
                signal.WaitOne();
                if (exception != null)
                    throw exception;
            });

        }


        /// <summary>
        /// Leaves the routine flow after a passed result. The loop runs twice, for i = 1 and 2, and
        /// each pass removes the page just below this one. With a stack of A, B, C and this page, C
        /// goes, then B, and PopAsync returns to A. Any exception, such as a stack too shallow for
        /// the index, is swallowed.
        /// </summary>
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                routineExecutor?.Stop();
                await Navigation.PopAsync();
            }
            catch (Exception x)
            {

            }
        }

        /// <summary>
        /// Same navigation as the OK button, but the user must first dismiss an alert, and the
        /// executor is stopped only after the alert closes.
        /// </summary>
        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                routineExecutor?.Stop();
                await Navigation.PopAsync();
            }
            catch (Exception x)
            {

            }
        }

        /// <summary>
        /// Turns a status code into page state and a message on the main thread. Any nonzero status
        /// re-enables OK and Not OK and clears Working, and OnComplete also resets the start button
        /// and stop grid. Status 0 shows the success alert only for OnComplete, so a zero
        /// precondition status shows nothing. Values outside the chain, such as 2 or 12, show
        /// nothing either.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (status != 0)
                {
                    this.Working = false;
                    btnOk.IsEnabled = true;
                    btnNotOk.IsEnabled = true;
                }
                if (eventType == "OnComplete")
                {

                    this.btnNotOk.IsEnabled = true;
                    this.btnOk.IsEnabled = true;
                    this.Working = false;
                    this.TestRunning = false;
                    this.TestRunning = false;
                    this.grdStop.IsVisible = false;
                    this.btnStart.Text = "Start";

                }

                // Alerts are not awaited, so the posted work ends while the alert is still open.
                if (status == 0 && eventType == "OnComplete")
                {
                    DisplayAlert("Alert", "Test Completed successfully \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 1)
                {
                    DisplayAlert("Alert", "Test Stopped \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 8)
                {
                    DisplayAlert("Alert", "Vehicle moving \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 9)
                {
                    DisplayAlert("Alert", "Start the engine \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 10)
                {
                    DisplayAlert("Alert", "Stop the engine \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 11)
                {
                    DisplayAlert("Alert", "Check battery condition \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 13)
                {
                    DisplayAlert("Alert", "Await coolant temp increase \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 14)
                {
                    DisplayAlert("Alert", "Release the accelerator pedal. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 15)
                {
                    DisplayAlert("Alert", "Apply park brake \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 16)
                {
                    DisplayAlert("Alert", "Charge battery Check battery condition \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 17)
                {
                    DisplayAlert("Alert", "Turn off PTO \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 18)
                {
                    DisplayAlert("Alert", "Apply neutral Gear Fault search transmission system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 19)
                {
                    DisplayAlert("Alert", "Turn the key to ON position \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 21)
                {
                    DisplayAlert("Alert", "Use other tests to failure search system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 25)
                {
                    DisplayAlert("Alert", "Failure search battery voltage signal \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 26)
                {
                    DisplayAlert("Alert", "Await completion or stop the following related routine control \n a.R1AF9 - SCR NOx conversion monitor \n b.XXXX - Fan tests \n c.XXXX - Urea Dosing test \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 37)
                {
                    DisplayAlert("Alert", "Failure search hardware,look for error codes \n - Exhaust mass flow sensor quality \n - Ambient air temperature sensor quality \n - etc \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 38)
                {
                    DisplayAlert("Alert", "Fault trace hardware and look for error codes in the ACM and ECM. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 39)
                {
                    DisplayAlert("Alert", "Fault trace hardware and look for error codes in the ECM. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 40)
                {
                    DisplayAlert("Alert", "Perform a DPF regeneration. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 41)
                {
                    DisplayAlert("Alert", "Donot disengage the clutch. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 42)
                {
                    DisplayAlert("Alert", "Start regeneration where warmer condition or await for warmer condition. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 43)
                {
                    DisplayAlert("Alert", "Check engine related component \n - EGR valve disabled(active fault codes) \n - EGR valve limited(system not warm) \n - Low Coolant Level \n - VGT disabled(active fault codes) \n - active fault codes on boost pressure \n 2. Check EATS system related components \n - Temp sensor for engine exhaust \n -Temp sensor after HC heating system \n - Temp sensor after DPF \n - Active OBD codes on regeneration temperature. \n - Active OBD codes on HC injection fuel pressure \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 44)
                {
                    DisplayAlert("Alert", "Wait a while before trying again if an earlier regenration was just ended \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 45)
                {
                    DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again \n 2.Look for reason that will negatively affect normal warming of the system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 46)
                {
                    DisplayAlert("Alert", "Leave test cell mode. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 47)
                {
                    DisplayAlert("Alert", "Replace DPF filter \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 48)
                {
                    DisplayAlert("Alert", "Put axle at high level \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 49)
                {
                    DisplayAlert("Alert", "Check fuel quality sensor \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 50)
                {
                    DisplayAlert("Alert", "Check engine cooling system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 51)
                {
                    DisplayAlert("Alert", "Check ambient air temp,temperature sensor value and maximum allowed ambient air temp threshold for performing regeneration Move vehicle to a cooler area or await cooler condition. If ambient air temp sensor value is unreasonable,check sensor for faults \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 52)
                {
                    DisplayAlert("Alert", "Await De-ice mode end \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 126)
                {
                    // 126 is the only status above 52 that gets a message.
                    DisplayAlert("Alert", "Test was completed okay but errors were detected. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }




            });
        }

        /// <summary>
        /// Both branches remove the same two pages and pop; the only difference is that a started
        /// executor is stopped first. PopAsync is not awaited, so the handler returns before the
        /// pop finishes.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                Navigation.PopAsync();
            }
            else
            {
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                Navigation.PopAsync();

            }
        }
        // to diaable button back
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so Xamarin.Forms does not
            // pop the page and only the on-screen buttons leave it.
            return true;
        }

        /// <summary>
        /// Stops the executor if one exists, then makes the same two removals as the other exits,
        /// followed by an unawaited pop.
        /// </summary>
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
