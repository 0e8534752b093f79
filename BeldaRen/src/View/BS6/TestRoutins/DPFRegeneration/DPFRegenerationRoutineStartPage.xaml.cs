/*
 * Runs a vehicle routine with live parameter monitoring on a page and shows the monitored values
 * and status messages to the technician. The start button builds a monitoring request from the
 * routine's parameter map and launches the executor on a worker thread. That thread blocks on a
 * reset event until the executor's observable errors or completes. Each response is handled on the
 * main thread: monitoring values update the fixed parameter table, and status-bearing responses go
 * to AddPreCondition. The exit handlers stop the executor and then leave the page, and most of
 * them also drop the two pages beneath it.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Model.CompressionTestM;
using BeldaRen.Model.NOxConversionTest;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.ApciPlus.ApciOnlineStorage;
using System;
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using System.Reactive.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.ViewModels;
using Acr.UserDialogs;
using BeldaRen.Views;
using BeldaRen.Model.RoutineModel;
using BeldaRen.View.BS6.LiveParameter;
using Newtonsoft.Json;

namespace BeldaRen.View.BS6.TestRoutins.DPFRegeneration
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPFRegenerationRoutineStartPage : BasePage
    {
        /// <summary>
        /// The routine being run; its Code, InputValue and ParameterToMonitor drive the run.
        /// </summary>
        private Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        /// <summary>
        /// Null until the first start. It is replaced on each start, so every stop path uses the
        /// null-conditional call.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        /// <summary>
        /// Decides what the start button does. False means a press starts the routine, and true
        /// means it stops it.
        /// </summary>
        private bool TestRunning = false;

        /// <summary>
        /// Rebuilt empty at each start on the worker thread, then appended to on the main thread as
        /// monitoring responses arrive.
        /// </summary>
        public List<string> Parameters { get; set; }
        public List<string> StatusLines { get; set; } = new List<string>();

        /// <summary>
        /// Backing field for ParameterList; the constructor replaces it through the property
        /// setter.
        /// </summary>
        private List<ParameterClass> parameterList = new List<ParameterClass>();
        public DPFRegenerationRoutineStartPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct
            , Routine _routine, Node node, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            this.node = node;
            // Each entry's ParametersID is matched against the monitored parameter codes to
            // receive its Values. Two entries share P1E2B, so both take the same monitored value.
            // Description and KeyName are passed to the value formatter.
            ParameterList = new List<ParameterClass>()
            {
                new ParameterClass(){Description="[1]-Exhaust gas temperature bank 1, Sensor 2 (T5) Pre DPF",ECUType="ACM",NodeType=null,ParametersID="P1E2B",Unit="Deg.C",Values ="",KeyName="EGT12"},
                new ParameterClass(){Description="[2]-Exhaust gas temperatmoure bank 1, Sensor 3 (T6) Pre SCR",ECUType="ACM",NodeType=null,ParametersID="P1E2B",Unit="Deg.C",Values="",KeyName="EGT13"},
                new ParameterClass(){Description="[1]-Diesel particulate filter bank 1, Delta pressure",ECUType="ACM",NodeType=null,ParametersID="P1E2C",Unit="Kpa",Values="", KeyName="DPF1_DP"},
                new ParameterClass(){Description="Engine Speed",ECUType="EMS",NodeType=null,ParametersID="P1E1L",Unit="rpm",Values="",KeyName="EGT11" },
                new ParameterClass(){Description="Soot level",ECUType="EMS",NodeType=null,ParametersID="P1HTM",Unit="%",Values="",KeyName=""},
                new ParameterClass(){Description="Soot level for OBDII",ECUType="EMS",NodeType=null,ParametersID="P11MZ",Unit="%",Values="",KeyName=""},
                new ParameterClass(){Description="[2]-Nox concentration bank1 sensor2",ECUType="EMS",NodeType=null,ParametersID="P1RJT",Unit="ppm",Values="" ,KeyName="NOX12"},
                new ParameterClass(){Description="[1]-Engine coolant temperature 1",ECUType="EMS",NodeType=null,ParametersID="P1E18",Unit="Deg.C",Values="",KeyName="Temp1"},
                new ParameterClass(){Description="Output Torque (EMS)",ECUType="EMS",NodeType=null,ParametersID="P1FVQ",Unit="Nm",Values="",KeyName=""},
            };
        }
        /// <summary>
        /// The setter raises OnPropertyChanged only when the whole list is replaced. Changes to an
        /// item's Values do not pass through this setter.
        /// </summary>
        public List<ParameterClass> ParameterList
        {
            get { return parameterList; }
            set
            {
                parameterList = value;

                OnPropertyChanged(nameof(ParameterList));
            }
        }
        /// <summary>
        /// One button both starts and stops the routine, switched by TestRunning. Any exception
        /// from building the request or from the awaited run lands in the catch, which resets the
        /// button.
        /// </summary>
        private async void BtnStart_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!TestRunning)
                {
                    // Shows the stop grid and the busy state from BasePage while the routine runs.
                    grdStop.IsVisible = true;
                    Working = true;
                    WorkingStatusText = "Running routine " + routine.Code + "...";

                    var infoMon = new ParameterMonitoringOperation();
                    // Passed to the monitoring operation as it stands; its unit is not set here.
                    infoMon.MonitoringInterval = 10;
                    infoMon.ParameterCodes = new Dictionary<Node, List<string>>();

                    foreach (var item in routine.ParameterToMonitor)
                    {
                        // First throws if no node of the physical product matches the key's Id,
                        // and Add throws if two keys resolve to the same node. Both exceptions
                        // reach the catch below before anything is launched.
                        infoMon.ParameterCodes.Add(this.physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                    }

                    // The button text and TestRunning change right after the routine is launched
                    // on a worker thread. The task is awaited after that, so errors thrown inside
                    // it reach the catch below.
                    var routineTask = StartRoutineWithMonitoring(infoMon);
                    btnStart.Text = "Stop";

                    TestRunning = true;
                    await routineTask;
                }
                else
                {
                    // A manual stop ends the run and enables the OK and Not OK buttons, so the
                    // technician can give a verdict.
                    routineExecutor?.Stop();
                    btnStart.Text = "Start";
                    TestRunning = false;
                    btnOk.IsEnabled = true;
                    btnNotOk.IsEnabled = true;
                    grdStop.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // The executor may already exist if the failure came after it was created, so it
                // is stopped here as well, and the button starts the routine again.
                routineExecutor?.Stop();
                // Clears the busy state and hides the stop grid, so the page is back to its idle
                // layout.
                Working = false;
                grdStop.IsVisible = false;
                btnStart.Text = "Start";
                TestRunning = false;
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Returns a task that finishes only when the executor's observable errors or completes.
        /// The worker thread, not the UI thread, is blocked while waiting.
        /// </summary>
        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                // Reset on each run, so values from an earlier run are dropped.
                Parameters = new List<string>();
                var def = new RoutineDefinition()
                {
                    RoutineCode = routine.Code,
                    RoutineInput = routine.InputValue,
                    Node = node
                };
                // A new executor is made for every run, with the scheduler, a fixed identifier
                // string, the definition and the monitoring request.
                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", def, serviceFactory.Log, parameterMonitoring: parameterMonitoring);
                // Starts unset. Only the error and completion callbacks set it, and so release the
                // wait below.
                var signal = new System.Threading.ManualResetEvent(false);
                Exception exception = null;
                // Three callbacks are subscribed: one per response, one on error and one on
                // completion. All UI work in them is posted to the main thread.
                routineExecutor.Observable.Subscribe(response =>
                {
                    // Posted to the main thread because it changes bound page state. Any exception
                    // inside is swallowed by the empty catch, which ends handling of that one
                    // response.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            var responseMonitoring = response as ParameterMonitoringResponse;
                            if (responseMonitoring != null)
                            {
                                // Each monitored value is added twice, once by each formatter, so
                                // a response with n values adds 2n lines.
                                Parameters.AddRange(responseMonitoring.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));
                                Parameters.AddRange(responseMonitoring.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + LiveParameterItem.ValueToString(x.Value.Value, "", "")));

                                // Only the first ParameterList.Count values (nine) are looked at,
                                // in reverse order. For example, with twelve monitored values,
                                // values 9 down to 1 are used and the rest are ignored.
                                foreach (var seItem in responseMonitoring.MonitoringValues.Take(ParameterList.Count).Reverse())
                                {
                                    // Where never returns null, so the loop runs over zero or more
                                    // entries whose ParametersID equals the monitored code.
                                    var Item = ParameterList.Where(x => x.ParametersID == seItem.Key.ParameterCode);
                                    if (Item != null)
                                    {
                                        foreach (ParameterClass l in Item)
                                        {
                                            // The NOx entry is formatted, parsed with the
                                            // invariant culture and clamped. A reading above 25000
                                            // shows as "0". For example, 30000 becomes "0" and
                                            // 1200.5 stays "1200.5". If parsing throws, the empty
                                            // catch skips the rest of this response.
                                            if (l.ParametersID == "P1RJT")
                                            {
                                                l.Values = LiveParameterItem.ValueToString(seItem.Value.Value, l.Description, l.KeyName);
                                                var values = double.Parse(l.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                if (values > 25000)
                                                {
                                                    l.Values = "0";
                                                }
                                                else
                                                    l.Values = Convert.ToString(values);
                                            }
                                            else
                                                l.Values = LiveParameterItem.ValueToString(seItem.Value.Value, l.Description, l.KeyName);
                                        }
                                    }
                                }
                                // The first monitoring response ends the busy indicator, even
                                // though the routine keeps running.
                                Working = false;
                            }

                            // The response is typed by the property names in its JSON. A response
                            // with RoutineStatus is checked first, so it wins even if it also
                            // carries RoutineOutput.
                            var responseJson = JsonConvert.SerializeObject(response);
                            if (responseJson.Contains("RoutineStatus"))
                            {
                                RoutineModel m = JsonConvert.DeserializeObject<RoutineModel>(responseJson);
                                // The event type here is not "OnComplete", so a status of 0 from a
                                // precondition response ends nothing and shows no alert.
                                AddPreCondition(m.RoutineStatus, m.State, m.Progress, "OnPreCondition");
                            }
                            else if (responseJson.Contains("RoutineOutput"))
                            {
                                NOxConversionTestModel p = JsonConvert.DeserializeObject<NOxConversionTestModel>(responseJson);
                                // The event type here is "OnComplete", so a StatusByte of 0 shows
                                // the success message and a non-zero value ends the busy state.
                                AddPreCondition(p.StatusByte, 0, 0, "OnComplete");
                            }
                            else
                            {
                                CompressionTestModel m = JsonConvert.DeserializeObject<CompressionTestModel>(responseJson);
                            }
                        }
                        catch (Exception) { }
                    });
                }, x =>
                {
                    // The error is stored before the signal is set, so the worker thread sees it
                    // when WaitOne returns and rethrows it to BtnStart_Clicked's catch, which shows
                    // it. The button is changed on the main thread, and starts the routine again.
                    exception = x;
                    // Releases the worker thread's wait only after the exception is stored, so the
                    // check below finds it.
                    signal.Set();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btnStart.Text = "Start";
                        TestRunning = false;
                    });
                }, () =>
                {
                    // On normal completion, the executor is stopped and the waiting worker thread
                    // is released. The button is reset on the main thread, so it starts the
                    // routine again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Working = false;
                        btnStart.Text = "Start";
                        TestRunning = false;
                    });
                    // Stops the executor before releasing the wait, so it has been told to stop by
                    // the time the awaiting handler resumes.
                    routineExecutor?.Stop();
                    signal.Set();
                });
                // The callbacks are attached before Start, so they are in place before the routine
                // is issued.
                routineExecutor.Start();
                // Blocks this worker thread until the error or completion callback sets the
                // signal. If the observable never ends, the task never finishes.
                signal.WaitOne();
                if (exception != null)
                {
                    // Rethrows the observable's error so it becomes the task's fault, which the
                    // awaiting click handler catches.
                    throw exception;
                }
            });
        }

        /// <summary>
        /// Leaves the routine pages without a message. The two pages beneath this one are removed,
        /// then this page is popped. Any exception, such as a short navigation stack, is swallowed.
        /// </summary>
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                for (int i = 1; i <= 2; i++)
                {
                    // Index Count - 2 is the page just beneath this one, and each removal shifts
                    // the next one into that slot. For example, with stack A, B, C, D (this page),
                    // C then B are removed, and the pop then returns to A.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                // Stops any running routine before leaving.
                routineExecutor?.Stop();
                await Navigation.PopAsync();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Works like btnOk_Clicked, but first waits for the technician to dismiss an alert asking
        /// for action.
        /// </summary>
        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                for (int i = 1; i <= 2; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                routineExecutor?.Stop();
                await Navigation.PopAsync();
            }
            catch (Exception) { }
        }




        /// <summary>
        /// Maps a routine status code to an operator instruction. Any non-zero status ends the busy
        /// state and lets the technician record OK or Not OK. Status 0 shows a message only when
        /// eventType is "OnComplete", and codes without a branch show nothing. Only status is read
        /// here.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {
            // The status handling is posted to the main thread and the caller does not wait for
            // it, so the alerts run after AddPreCondition returns.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (status != 0)
                {
                    Working = false;
                    btnOk.IsEnabled = true;
                    btnNotOk.IsEnabled = true;
                }

                // Status 0 counts as success only together with the "OnComplete" event type, which
                // comes from the routine output branch.
                if (status == 0 && eventType == "OnComplete")
                {
                    await DisplayAlert("Alert", "Test Completed successfully \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok"); 
                }
                else if (status == 1)
                {
                    await DisplayAlert("Alert", "Test Stopped \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 8)
                {
                    await DisplayAlert("Alert", "Vehicle moving \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 9)
                {
                    await DisplayAlert("Alert", "Start the engine \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 10)
                {
                    await DisplayAlert("Alert", "Stop the engine \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 11)
                {
                    await DisplayAlert("Alert", "Check battery condition \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                // A second if chain starts here, but each branch tests a single different status,
                // so one call shows at most one alert.
                if (status == 13)
                {
                    await DisplayAlert("Alert", "Await coolant temp increase \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 14)
                {
                    await DisplayAlert("Alert", "Release the accelerator pedal. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 15)
                {
                    await DisplayAlert("Alert", "Apply park brake \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 16)
                {
                    await DisplayAlert("Alert", "Charge battery Check battery condition \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 17)
                {
                    await DisplayAlert("Alert", "Turn off PTO \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 18)
                {
                    await DisplayAlert("Alert", "Apply neutral Gear Fault search transmission system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 19)
                {
                    await DisplayAlert("Alert", "Turn the key to ON position \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 21)
                {
                    await DisplayAlert("Alert", "Use other tests to failure search system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 25)
                {
                    await DisplayAlert("Alert", "Failure search battery voltage signal \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 26)
                {
                    // The message lists other routine controls that must finish or be stopped
                    // before this routine can run.
                    await DisplayAlert("Alert", "Await completion or stop the following related routine control \n a.R1AF9 - SCR NOx conversion monitor \n b.XXXX - Fan tests \n c.XXXX - Urea Dosing test \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 37)
                {
                    await DisplayAlert("Alert", "Failure search hardware,look for error codes \n - Exhaust mass flow sensor quality \n - Ambient air temperature sensor quality \n - etc \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 38)
                {
                    await DisplayAlert("Alert", "Fault trace hardware and look for error codes in the ACM and ECM. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 39)
                {
                    await DisplayAlert("Alert", "Fault trace hardware and look for error codes in the ECM. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 40)
                {
                    await DisplayAlert("Alert", "Perform a DPF regeneration. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 41)
                {
                    await DisplayAlert("Alert", "Donot disengage the clutch. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 42)
                {
                    await DisplayAlert("Alert", "Start regeneration where warmer condition or await for warmer condition. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 43)
                {
                    await DisplayAlert("Alert", "Check engine related component \n - EGR valve disabled(active fault codes) \n - EGR valve limited(system not warm) \n - Low Coolant Level \n - VGT disabled(active fault codes) \n - active fault codes on boost pressure \n 2. Check EATS system related components \n - Temp sensor for engine exhaust \n -Temp sensor after HC heating system \n - Temp sensor after DPF \n - Active OBD codes on regeneration temperature. \n - Active OBD codes on HC injection fuel pressure \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 44)
                {
                    await DisplayAlert("Alert", "Wait a while before trying again if an earlier regenration was just ended \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 45)
                {
                    await DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again \n 2.Look for reason that will negatively affect normal warming of the system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 46)
                {
                    await DisplayAlert("Alert", "Leave test cell mode. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 47)
                {
                    await DisplayAlert("Alert", "Replace DPF filter \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 48)
                {
                    await DisplayAlert("Alert", "Put axle at high level \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 49)
                {
                    await DisplayAlert("Alert", "Check fuel quality sensor \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 50)
                {
                    await DisplayAlert("Alert", "Check engine cooling system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 51)
                {
                    await DisplayAlert("Alert", "Check ambient air temp,temperature sensor value and maximum allowed ambient air temp threshold for performing regeneration Move vehicle to a cooler area or await cooler condition. If ambient air temp sensor value is unreasonable,check sensor for faults \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 52)
                {
                    await DisplayAlert("Alert", "Await De-ice mode end \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
                else if (status == 126)
                {
                    // Status 126 is non-zero, so besides this alert it also ends the busy state
                    // and enables the verdict buttons.
                    await DisplayAlert("Alert", "Test was completed okay but errors were detected. \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
            });
        }

        /// <summary>
        /// Same exit as the verdict buttons: stop, remove the two pages beneath, then pop without
        /// awaiting. With fewer than three pages on the stack, the index is out of range and
        /// nothing catches it here.
        /// </summary>
        void BackClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            { for (int i = 1; i <= 2; i++) Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]); }
            Navigation.PopAsync();
        }
        /// <summary>
        /// Handles the hardware back button. Unlike the other exits, it pops only this page and
        /// leaves the pages beneath it in place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The executor is stopped and this page popped here, so true is returned to keep the
            // platform from popping the page beneath it as well.
            routineExecutor?.Stop();
            Navigation.PopAsync();
            return true;
        }
        /// <summary>
        /// Does the same as BackClicked. It is marked async but awaits nothing, so the pop runs
        /// without waiting.
        /// </summary>
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            { for (int i = 1; i <= 2; i++) Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]); }
            Navigation.PopAsync();
        }
    }
}
