/*
 * Runs a vehicle diagnostic routine from a Xamarin.Forms page while monitoring parameters, shows
 * two monitored values, and turns the routine's status codes into alert messages. Start builds a
 * monitoring request from the routine's parameter list. StartRoutineWithMonitoring then creates
 * the executor on a pool thread, subscribes to its responses and blocks until the stream ends or
 * fails. Each response is posted to the main thread for display and is also matched, by its
 * serialized JSON, to a status or output model, which AddPreCondition maps to button states and
 * alerts. The routineExecutor field is written by that pool thread and read by every stop,
 * verdict, back and exit handler, each of which stops it before any navigation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Model.NOxConversionTest;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BeldaRen.View.TestRoutins.EGRValveTest.MechanicalEgr
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MechanicalEGRValveTestStartPage : Views.BasePage
    {
        /// <summary>
        /// Routine chosen by the caller. Its Code and InputValue become the routine definition, and
        /// its ParameterToMonitor map decides which parameters are polled.
        /// </summary>
        Routine routine;
        /// <summary>
        /// Display strings of the form "code - value" collected from monitoring responses. The list
        /// is replaced on each start and only appended to on the main thread, where the latest
        /// matching entries are read back.
        /// </summary>
        public List<string> Parameters { get; set; }
        public List<string> StatusLines { get; set; } = new List<string>();
        /// <summary>
        /// Handed to the executor when a run starts; the page uses it for nothing else.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// Node that the routine itself targets. The monitoring operation instead uses nodes looked
        /// up in the physical product.
        /// </summary>
        private readonly Node node;
        int RoutineTime;
        bool showFirstTimeSms;
        bool IsRoutineStart;
        /// <summary>
        /// Created inside StartRoutineWithMonitoring, so it is null until the first start reaches
        /// that point. Every handler calls it through ?., so stopping before then does nothing.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        private int ij;

        /// <summary>
        /// Only stores the routine, scheduler and node, and nothing runs until Start is pressed.
        /// The products and user go to the base page, whose physicalProduct is later read to
        /// resolve the monitoring nodes.
        /// </summary>
        public MechanicalEGRValveTestStartPage(IActivityScheduler activityScheduler,
            IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct,
            Routine _routine, Node node, Torronix.Apis.Security.Users.User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            this.node = node;
        }
        /// <summary>
        /// Stops a running routine without changing any button state. A failure from Stop is logged
        /// and shown to the user instead of escaping the async void handler.
        /// </summary>
        private async void BtnStop_Clicked(object sender, EventArgs e)
        {
            try
            {
                routineExecutor?.Stop();
            }
            catch (Exception ex)
            {
                ServiceFactory.Log.Error(ex.ToString(), "MechanicalEGRValveTestStartPage.xaml.cs", nameof(BtnStop_Clicked), 68);
                await this.DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Reading Exception marks a faulted task's exception as observed, so it is not reported as
        /// unobserved. The value is kept only in a local.
        /// </summary>
        public static void OnMyAsyncMethodFailed(Task task)
        {
            var Exceptions = task.Exception;
        }

        /// <summary>
        /// Starts the routine and waits for it without blocking the main thread. Errors from
        /// building the request, from starting and from the run itself all end in the catch below,
        /// which stops the executor, logs the error and shows an alert.
        /// </summary>
        private async void BtnStart_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Working is cleared again when the first code's monitored value is shown, when a
                // routine status response arrives, or when an OnComplete output arrives.
                this.Working = true;
                this.WorkingStatusText = "Test in process...";

                // MonitoringInterval is passed through unchanged. The map is keyed by physical
                // node, and each node holds the parameter codes to poll on it.
                var parameterMonitoring = new ParameterMonitoringOperation
                {
                    MonitoringInterval = 10,
                    ParameterCodes = new Dictionary<Node, List<string>>()
                };

                // Each entry's key is matched by NodeId.Id to a node of the physical product, so
                // two entries whose keys carry the same id resolve to one node.
                foreach (var entry in this.routine.ParameterToMonitor)
                {
                    parameterMonitoring.ParameterCodes.Add(
                        this.physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(entry.Key.Id)),
                        entry.Value);
                }

                // The button states below are set while the routine is still starting. The task
                // is awaited after that, so the surrounding catch sees failures of the run as well
                // as of the setup above, such as First throwing when no physical node matches the
                // routine's node id, or Add throwing on a duplicate node.
                var routineTask = StartRoutineWithMonitoring(parameterMonitoring);

                this.BtnStartTest.IsEnabled = false;
                this.BtnStopTest.IsEnabled = true;
                await routineTask;
            }
            catch (Exception ex)
            {

                // Stopping here covers failures that occur after the executor has already been
                // started.
                BtnStartTest.IsEnabled = false;
                BtnStopTest.IsEnabled = true;
                routineExecutor?.Stop();

                ServiceFactory.Log.Error(ex.ToString(), "MechanicalEGRValveTestStartPage.xaml.cs", nameof(BtnStart_Clicked), 102);
                // TaskCanceledException carries the message "A task was canceled.", so a cancelled
                // run is reported as the end of the test rather than as an error. Any other
                // message is shown as it is.
                if (ex.Message.Contains("A task was canceled"))
                {
                    await this.DisplayAlert("Status", "Test completed if needed start test again.", "OK");
                }
                else
                {
                    await this.DisplayAlert("Routine stop error", ex.Message, "OK");
                }
            }
        }

        /// <summary>
        /// Unlike BtnStop_Clicked, this also enables Ok, Not Ok and Start and disables Stop, so the
        /// technician can give a verdict or run again. Any exception, from Stop or from the button
        /// updates, is dropped.
        /// </summary>
        private async void BtnStopTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                routineExecutor?.Stop();
                btnOk.IsEnabled = true;
                btnNotOk.IsEnabled = true;
                BtnStartTest.IsEnabled = true;
                BtnStopTest.IsEnabled = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns the run as a task that completes after the executor's stream completes, or
        /// faults with the stream's exception.
        /// </summary>
        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // The work runs on a pool thread because it blocks on exitEvent until the routine
            // ends. An exception rethrown at the end of this lambda reaches BtnStart_Clicked's
            // catch, which awaits the returned task.
            return Task.Run(() =>
            {
                // A fresh list for each run, so values from an earlier run are not matched by the
                // lookups below.
                Parameters = new List<string>();
                var routineDefinition = new RoutineDefinition()
                {
                    RoutineCode = this.routine.Code,
                    RoutineInput = this.routine.InputValue,
                    Node = this.node
                };

                // The executor is stored in the field before Start, so the stop handlers can reach
                // it while this thread is blocked. The second argument is a fixed string passed
                // through as it stands.
                this.routineExecutor = new RoutineWithMonitoring(
                    this.activityScheduler,
                    "XW000002",
                    routineDefinition,
                    ServiceFactory.Log,
                    parameterMonitoring);
                // Starts unset. The error and completion callbacks set it, which releases the
                // WaitOne below.
                var exitEvent = new ManualResetEvent(false);

                // Set by the error callback and rethrown after the wait; this is how a stream
                // failure faults the returned task.
                Exception executionException = null;

                var results = new List<IResponse>();
                // Three callbacks are registered: one for each response, one for a stream error
                // and one for stream completion.
                this.routineExecutor.Observable.Subscribe(
                    response =>
                    {
                        // Only monitoring responses add display lines. The append is posted to the
                        // main thread, where the display lookups also run.
                        var parameterResponse = response as ParameterMonitoringResponse;
                        if (parameterResponse != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Each monitored value becomes "code - value". For example, code
                                // P1E2L with a value that ValueToString formats as 3.2 gives
                                // "P1E2L - 3.2".
                                Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => $"{x.Key.ParameterCode} - {ParameterItem.ValueToString(x.Value.Value)}"));
                            });
                        }
                        // Posted for every response, not only monitoring ones, so both text boxes
                        // are refreshed from the latest entries whenever anything arrives.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // LastOrDefault picks the newest entry whose text contains the code
                            // anywhere, in either the code part or the value part. With no such
                            // entry, the text box keeps its old text.
                            var MassFlow = Parameters.LastOrDefault(x => x.Contains("P1FWJ"));
                            if (MassFlow != null)
                            {
                                Working = false;
                                // Splitting "P1FWJ - 12.5" on spaces gives ["P1FWJ", "-", "12.5"],
                                // so index 2 is the first word of the value. A value such as "12.5
                                // kPa" would show only "12.5".
                                string[] words = MassFlow.Split(' ');
                                txtPressureValue.Text = words[2];
                            }
                            // The same lookup for the second code, shown in txtMassFlow. This one
                            // does not change Working.
                            var MassFlow1 = Parameters.LastOrDefault(x => x.Contains("P1E2L"));
                            if (MassFlow1 != null)
                            {
                                string[] words1 = MassFlow1.Split(' ');
                                txtMassFlow.Text = words1[2];
                            }
                        });
                        // The response is routed by its serialized JSON: a text check for
                        // RoutineStatus, then RoutineOutput, decides which model it is read back
                        // into. The check matches the name anywhere in the JSON, including inside
                        // string values.
                        var strValue = JsonConvert.SerializeObject(response);

                        if (strValue.Contains("RoutineStatus"))
                        {
                            // With event type OnPreCondition, AddPreCondition shows an alert but
                            // leaves the buttons and IsRoutineStart as they are.
                            var statusModel = JsonConvert.DeserializeObject<BeldaRen.Model.RoutineModel.RoutineModel>(strValue);
                            // The routine status is passed as status and drives the alert text. State
                            // and progress are passed in but not read by AddPreCondition.
                            AddPreCondition(statusModel.RoutineStatus, statusModel.State, statusModel.Progress, "OnPreCondition");
                            Working = false;
                        }
                        else if (strValue.Contains("RoutineOutput"))
                        {
                            // Read back into NOxConversionTestModel. Going through OnComplete
                            // resets the buttons for a verdict or another run, whatever the status
                            // byte is.
                            var output = JsonConvert.DeserializeObject<BeldaRen.Model.NOxConversionTest.NOxConversionTestModel>(strValue);
                            // The output's status byte is passed as status. A value of 0 here is the
                            // only case reported as success.
                            AddPreCondition(output.StatusByte, 0, 0, "OnComplete");
                        }
                        else
                        {
                            var compressionTest = JsonConvert.DeserializeObject<BeldaRen.Model.CompressionTestM.CompressionTestModel>(strValue);
                        }

                    },
                    exception =>
                    {
                        // On failure, Ok and Not Ok are enabled on the main thread so the
                        // technician can still give a verdict. Start is enabled again for a retry.
                        // The exception is stored before the event is set, so the waiting thread
                        // sees it when it wakes.
                        this.IsRoutineStart = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btnOk.IsEnabled = true;
                            btnNotOk.IsEnabled = true;
                            BtnStartTest.IsEnabled = true;
                            BtnStopTest.IsEnabled = false;
                        });
                        executionException = exception;
                        exitEvent.Set();
                    },
                    () =>
                    {
                        // Completion sets the event from a main-thread action, so the waiting pool
                        // thread wakes only once the main thread has run it. The main thread is
                        // free to do so because BtnStart_Clicked awaits the task rather than
                        // blocking on it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            exitEvent.Set();
                        });
                    });
                this.routineExecutor.Start();
                // Blocks this pool thread, not the UI, until the error or completion callback sets
                // the event. If neither callback ever runs, the returned task never completes.
                exitEvent.WaitOne();
                if (executionException != null)
                {
                    throw executionException;
                }
            });
        }
        /// <summary>
        /// Maps a routine status code to button states and an alert, all on the main thread. Only
        /// OnComplete touches the buttons. Status 0 shows the success alert only for OnComplete,
        /// while each other listed code shows its alert for either event type. For example, status
        /// 9 from a status response shows "Start the engine", while status 0 from a status
        /// response, or an unlisted code such as 2, shows nothing. The alerts are not awaited, so
        /// this action returns before the user closes them.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Puts the page into the verdict state: Ok, Not Ok and Start enabled, Stop
                // disabled, and the busy indicator cleared.
                if (eventType == "OnComplete")
                {
                    btnNotOk.IsEnabled = true;
                    btnOk.IsEnabled = true;
                    BtnStopTest.IsEnabled = false;
                    BtnStartTest.IsEnabled = true;
                    this.Working = false;
                    this.IsRoutineStart = false;
                }
                if (status == 0 && eventType == "OnComplete")
                {
                    this.DisplayAlert("Alert", "Test Completed successfully", "Ok");
                }
                else if (status == 1)
                {
                    this.DisplayAlert("Alert", "Test Stopped ", "Ok");
                }
                else if (status == 8)
                {
                    this.DisplayAlert("Alert", "Vehicle moving", "Ok");
                }
                else if (status == 9)
                {
                    this.DisplayAlert("Alert", "Start the engine", "Ok");
                }
                else if (status == 10)
                {
                    this.DisplayAlert("Alert", "Stop the engine", "Ok");
                }
                else if (status == 11)
                {
                    this.DisplayAlert("Alert", "Check battery condition", "Ok");
                }
                else if (status == 13)
                {
                    this.DisplayAlert("Alert", "Await coolant temp increase", "Ok");
                }
                else if (status == 14)
                {
                    this.DisplayAlert("Alert", "Release the accelerator pedal", "Ok");
                }
                else if (status == 15)
                {
                    this.DisplayAlert("Alert", "Apply park brake", "Ok");
                }
                else if (status == 16)
                {
                    this.DisplayAlert("Alert", "Charge battery Check battery condition", "Ok");
                }
                else if (status == 17)
                {
                    this.DisplayAlert("Alert", "Turn off PTO", "Ok");
                }
                else if (status == 18)
                {
                    this.DisplayAlert("Alert", "Apply neutral Gear Fault search transmission system", "Ok");
                }
                else if (status == 19)
                {
                    this.DisplayAlert("Alert", "Turn the key to ON position", "Ok");
                }
                else if (status == 21)
                {
                    this.DisplayAlert("Alert", "Use other tests to failure search system", "Ok");
                }
                else if (status == 25)
                {
                    this.DisplayAlert("Alert", "Search battery voltage signal", "Ok");
                }
                else if (status == 26)
                {
                    this.DisplayAlert("Alert", "Await completion or stop the following related routine control \n a.R1AF9 - SCR NOx conversion monitor \n b.XXXX - Fan tests \n c.XXXX - Urea Dosing test", "Ok");
                }
                else if (status == 37)
                {
                    this.DisplayAlert("Alert", "Trace Fault hardware and look for error codes in the ECM and deactivate", "Ok");
                }
                else if (status == 38)
                {
                    this.DisplayAlert("Alert", "1. Await cool down of SCR, by continuous idling with somewhat increased engine speed and then restart the test \n 2.Check for faults codes that imply increased engine speed and then restart the test. \n 3.Manually check for excessive crystallization causing the increased back pressure, by removing dissassembling the pipes and removing the crystals.", "Ok");
                }
                else if (status == 39)
                {
                    this.DisplayAlert("Alert", "1. Await completion of ongoing regeneratiion. \n 2.Await completion of heat mode", "Ok");
                }
                else if (status == 40)
                {
                    this.DisplayAlert("Alert", "1. Remove inhibit regeneration switch request", "Ok");
                }
                else if (status == 41)
                {
                    this.DisplayAlert("Alert", "Donot disengage the clutch.", "Ok");
                }
                else if (status == 42)
                {
                    this.DisplayAlert("Alert", "Start regeneration where warmer condition or await for warmer condition.", "Ok");
                }
                else if (status == 43)
                {
                    this.DisplayAlert("Alert", "Check engine related component \n - EGR valve disabled(active fault codes) \n - EGR valve limited(system not warm) \n - Low Coolant Level \n - VGT disabled(active fault codes) \n - active fault codes on boost pressure \n 2. Check EATS system related components \n - Temp sensor for engine exhaust \n -Temp sensor after HC heating system \n - Temp sensor after DPF \n - Active OBD codes on regeneration temperature. \n - Active OBD codes on HC injection fuel pressure", "Ok");
                }
                else if (status == 44)
                {
                    this.DisplayAlert("Alert", "Wait a while before trying again if an earlier regenration was just ended", "Ok");
                }
                else if (status == 45)
                {
                    this.DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again \n 2.Look for reason that will negatively affect normal warming of the system", "Ok");
                }
                else if (status == 46)
                {
                    this.DisplayAlert("Alert", "Leave test cell mode.", "Ok");
                }
                else if (status == 47)
                {
                    this.DisplayAlert("Alert", "Replace DPF filter", "Ok");
                }
                else if (status == 48)
                {
                    this.DisplayAlert("Alert", "Wait Remaining time before test is allowed.", "Ok");
                }
                else if (status == 49)
                {
                    // Same text as for 48, so the alert alone does not tell these two codes apart.
                    this.DisplayAlert("Alert", "Wait Remaining time before test is allowed.", "Ok");
                }
                else if (status == 50)
                {
                    this.DisplayAlert("Alert", "Check engine cooling system", "Ok");
                }
                else if (status == 51)
                {
                    this.DisplayAlert("Alert", "Check ambient air temp,temperature sensor value and maximum allowed ambient air temp threshold for performing regeneration Move vehicle to a cooler area or await cooler condition. If ambient air temp sensor value is unreasonable,check sensor for faults", "Ok");
                }
                else if (status == 52)
                {
                    this.DisplayAlert("Alert", "Await De-ice mode end", "Ok");
                }
                else if (status == 126)
                {
                    this.DisplayAlert("Alert", "Test was completed with errors detected.", "Ok");
                }

            });
        }

        /// <summary>
        /// Records the verdict by leaving: the routine is stopped, the two pages beneath this one
        /// are removed, and this one is popped. Any exception, for example from a stack too short
        /// to index, is caught and dropped, leaving the stack as far as it got.
        /// </summary>
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                routineExecutor?.Stop();
                //pop page
                for (int i = 1; i < 3; i++)
                {
                    // Both passes remove the page just below the top. With a stack [A, B, C, D,
                    // this], the first pass removes D and the second removes C, and PopAsync then
                    // shows B.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as btnOk_Clicked, except that it first shows a fault alert and awaits it, so the
        /// navigation waits until the user closes the alert.
        /// </summary>
        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            await this.DisplayAlert("Alert", "Take the neccessary action and resolve the faulty component ", "Ok");
            //pop page
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            await Navigation.PopAsync();
        }

        private async void BackClicked(object sender, EventArgs e)
        {
            try
            {
                // The routine is stopped before leaving, as in the Ok and Not Ok handlers, so it
                // does not run on after the page is gone.
                routineExecutor?.Stop();
                //pop page
                for (int i = 1; i < 3; i++)
                {
                    // Uses the same removal as the Ok and Not Ok handlers.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page can only be left through
        /// its own buttons, each of which stops the routine first.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// With a stack [A, B, this], this returns to B and leaves the earlier pages in place.
        /// </summary>
        async void BtnExitClicked(object sender, System.EventArgs e)
        {
            // Only this page is popped, unlike the back button, which removes two more pages. The
            // routine is stopped first, as on the back button.
            routineExecutor?.Stop();
            await Navigation.PopAsync();
        }
    }
}
