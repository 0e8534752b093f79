/*
 * Runs a diagnostic routine on a vehicle node from a page and turns its streamed responses into
 * parameter lines and operator alerts. The Start handler builds a parameter-monitoring request
 * from the routine's ParameterToMonitor map and awaits StartRoutineWithMonitoring. That method
 * creates the executor on a pool thread, subscribes to its observable and blocks until the stream
 * ends. Status responses are passed to AddPreCondition, which shows the alerts on the main thread
 * and enables the OK/Not OK buttons on completion. The stop, back and exit handlers share the
 * routineExecutor field, which stays null until the first Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Models;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.EGRValveTest.ElectricalEgr
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElectricalEGRValveTestStartPage : BasePage
    {
        /// <summary>
        /// Routine supplied by the caller; its Code, InputValue and ParameterToMonitor drive both
        /// the routine definition and the monitoring request.
        /// </summary>
        Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        int RoutineTime;
        public List<string> Parameters { get; set; }
        bool showFirstTimeSms;
        /// <summary>
        /// Toggled by the Start button and cleared by AddPreCondition on completion, so a tap
        /// either starts a run or only clears this flag.
        /// </summary>
        bool IsRoutineStart;
        public List<string> StatusLines { get; set; } = new List<string>();
        /// <summary>
        /// Replaced on every start and read by the stop, back and exit handlers, which use ?.
        /// because it is null until the first start.
        /// </summary>
        IRoutineExecutor routineExecutor;
        private int ij;

        public ElectricalEGRValveTestStartPage(IActivityScheduler activityScheduler,IServiceFactory serviceFactory,
                  Torronix.Apis.Domain.Products.Product vdaProduct, Product physicalProduct, Routine _routine, Node node, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Must run before any handler touches btnOk or btnNotOk, since those XAML-generated
            // fields are assigned here.
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            this.node = node;
        }
        async void BtnStop_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Failures thrown by Stop are logged in full and their message is shown, so the
                // page stays open.
                routineExecutor?.Stop();
            }
            catch (Exception ex)
            {
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }

        }
        #region Methods
        public static void OnMyAsyncMethodFailed(Task task)
        {
            var ex = task.Exception;
        }
        #endregion
        async void BtnStart_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each start assembles a fresh monitoring request, so parameter codes from an
                // earlier run are never carried over.
                if (!IsRoutineStart)
                {
                    Working = true;
                    WorkingStatusText = "Test in process...";
                    ParameterMonitoringOperation parameterMonitoring = new ParameterMonitoringOperation();

                    parameterMonitoring.MonitoringInterval = 10;
                    // Keys are the physical product's Node objects, not the routine's keys, so
                    // each entry is looked up on physicalProduct below.
                    parameterMonitoring.ParameterCodes = new Dictionary<Node, List<string>>();
                    if (routine.ParameterToMonitor != null)
                    {
                        foreach (var item in routine.ParameterToMonitor)
                        {
                            // First throws if no physical node has a matching Id, and Add throws
                            // if two routine keys resolve to the same node. Both cases land in the
                            // catch below, which clears Working and shows the message.
                            parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                        }
                    }


                    // The await completes only after the routine's observable has completed or
                    // failed, because StartRoutineWithMonitoring blocks until then.
                    await StartRoutineWithMonitoring(parameterMonitoring);
                    IsRoutineStart = true;
                    Working = false;
                    return;
                }
                else if (IsRoutineStart)
                {
                    IsRoutineStart = false;
                    return;
                }

            }
            catch (Exception ex)
            {
                // Clearing Working here hides the busy indicator when the run fails, including
                // when the routine's error is rethrown from StartRoutineWithMonitoring.
                Working = false;
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }

        }
        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // Task.Run moves the blocking wait below off the UI thread, which is why every UI
            // update inside uses Device.BeginInvokeOnMainThread.
            return Task.Run(() =>
           {
               // Replaced per run, so values shown are only from the current routine; additions
               // are made on the main thread to keep list access on one thread.
               Parameters = new List<string>();

               RoutineDefinition routineDefinition = new RoutineDefinition()
               {
                   RoutineCode = routine.Code, RoutineInput = routine.InputValue,
                   Node = node
               };
               routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition,serviceFactory.Log, parameterMonitoring);
               var signal = new System.Threading.ManualResetEvent(false);
               Exception exception = null;
               // Every response is classified by serializing it to JSON and searching the text.
               // "RoutineStatus" is tested first, so a response containing both markers takes the
               // status path.
               var subscription = routineExecutor.Observable.Subscribe(response =>
               {
                   var parameterResponse = response as ParameterMonitoringResponse;
                   if (parameterResponse != null)
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           // Each monitored value becomes one "code - value" line; for example a
                           // code "P1" with a formatted value "12" yields "P1 - 12".
                           Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => $"{x.Key.ParameterCode} - {ViewModels.ParameterItem.ValueToString(x.Value.Value)}"));
                       });
                   }
                   string msg = JsonConvert.SerializeObject(response);

                   if (msg.Contains("RoutineStatus"))
                   {
                       var deserializedClass = JsonConvert.DeserializeObject<RoutineModel>(msg);
                       // Preconditions and intermediate status go through the same alert mapping
                       // as completion, but with the "OnPreCondition" event type, so they never
                       // enable the OK/Not OK buttons.
                       AddPreCondition(deserializedClass.RoutineStatus, deserializedClass.State, deserializedClass.Progress, "OnPreCondition");
                   }
                   else if (msg.Contains("RoutineOutput"))
                   {
                       var deserializedClass = JsonConvert.DeserializeObject<Model.NOxConversionTest.NOxConversionTestModel>(msg);
                       // The output's StatusByte becomes the status, and the "OnComplete" event
                       // type unlocks the result buttons and ends the working state.
                       AddPreCondition(deserializedClass.StatusByte, 0, 0, "OnComplete");
                   }
                   else
                   {
                       var deserializedClass = JsonConvert.DeserializeObject<Model.CompressionTestM.CompressionTestModel>(msg);
                   }


               }, x =>
               {
                   // The error is only stored here and rethrown after the wait, so it surfaces to
                   // the awaiting Start handler instead of dying on the observable's thread.
                   exception = x;
                   signal.Set();
               }, () => signal.Set());

               // Subscribing before Start ensures no early response or completion is missed.
               // Otherwise the signal might never be set and WaitOne would block forever.
               routineExecutor.Start();
               // Blocks this pool thread until OnError or OnCompleted sets the signal; the
               // subscription is not disposed afterwards.
               signal.WaitOne();
               signal.Dispose();

               if (exception != null)
               {
                   throw exception;
               }
           });
        }

        protected override bool OnBackButtonPressed()
        {
            // Stops a running routine before the default back navigation so it does not keep
            // sending responses to a page that is gone.
            routineExecutor?.Stop();
            return base.OnBackButtonPressed();
        }          public void AddPreCondition(int status, int state, int progress,string eventType)
        {
            // Called from the observable's thread, so all UI work is posted to the main thread;
            // DisplayAlert is not awaited, so repeated calls can stack alerts.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Completion always re-enables both result buttons and resets the run state,
                // whatever the status value.
                if (eventType == "OnComplete")
                {
                    btnNotOk.IsEnabled = true;
                    btnOk.IsEnabled = true;
                    Working = false;
                    IsRoutineStart = false;
                }

                // Status 0 shows the success alert only for "OnComplete"; a 0 arriving as
                // "OnPreCondition" matches no branch and shows nothing.
                if (status == 0 && eventType == "OnComplete")
                {
                    DisplayAlert("Alert", "Test Completed successfully", "Ok");
                }

                else if (status == 1)
                {
                    DisplayAlert("Alert", "Test Stopped ", "Ok");
                }
                else if (status == 8)
                {
                    DisplayAlert("Alert", "Vehicle moving", "Ok");
                }
                else if (status == 9)
                {
                    DisplayAlert("Alert", "Start the engine", "Ok");
                }
                else if (status == 10)
                {
                    DisplayAlert("Alert", "Stop the engine", "Ok");
                }
                else if (status == 11)
                {
                    DisplayAlert("Alert", "Check battery condition", "Ok");
                }
                else if (status == 13)
                {
                    DisplayAlert("Alert", "Await coolant temp increase", "Ok");
                }
                else if (status == 14)
                {
                    DisplayAlert("Alert", "Release the accelerator pedal", "Ok");
                }
                else if (status == 15)
                {
                    DisplayAlert("Alert", "Apply park brake", "Ok");
                }
                else if (status == 16)
                {
                    DisplayAlert("Alert", "Charge battery Check battery condition", "Ok");
                }
                else if (status == 17)
                {
                    DisplayAlert("Alert", "Turn off PTO", "Ok");
                }
                else if (status == 18)
                {
                    DisplayAlert("Alert", "Apply neutral Gear Fault search transmission system", "Ok");
                }
                else if (status == 19)
                {
                    DisplayAlert("Alert", "Turn the key to ON position", "Ok");
                }
                else if (status == 21)
                {
                    DisplayAlert("Alert", "Use other tests to failure search system", "Ok");
                }
                else if (status == 25)
                {
                    DisplayAlert("Alert", "Search battery voltage signal", "Ok");
                }
                else if (status == 26)
                {
                    DisplayAlert("Alert", "Await completion or stop the following related routine control " +
                        "\n a.R1AF9 - SCR NOx conversion monitor " +
                       "\n b.XXXX - Fan tests " +
                       "\n c.XXXX - Urea Dosing test", "Ok");
                }

                else if (status == 37)
                {
                    DisplayAlert("Alert", "Trace Fault hardware and look for error codes in the ECM and deactivate", "Ok");
                }
                else if (status == 38)
                {
                    DisplayAlert("Alert", "1. Await cool down of SCR, by continuous idling with somewhat increased engine speed and then restart the test " +
                        "\n 2.Check for faults codes that imply increased engine speed and then restart the test. " +
                        "\n 3.Manually check for excessive crystallization causing the increased back pressure, by removing dissassembling the pipes and removing the crystals.", "Ok");
                }
                else if (status == 39)
                {
                    DisplayAlert("Alert", "1. Await completion of ongoing regeneratiion. \n 2.Await completion of heat mode", "Ok");
                }
                else if (status == 40)
                {
                    DisplayAlert("Alert", "1. Remove inhibit regeneration switch request", "Ok");
                }
                else if (status == 41)
                {
                    DisplayAlert("Alert", "Donot disengage the clutch.", "Ok");
                }
                else if (status == 42)
                {
                    DisplayAlert("Alert", "Start regeneration where warmer condition or await for warmer condition.", "Ok");
                }
                else if (status == 43)
                {
                    DisplayAlert("Alert", "Check engine related component " +
                        "\n - EGR valve disabled(active fault codes) " +
                        "\n - EGR valve limited(system not warm) " +
                        "\n - Low Coolant Level " +
                        "\n - VGT disabled(active fault codes) " +
                        "\n - active fault codes on boost pressure " +
                        "\n 2. Check EATS system related components " +
                        "\n - Temp sensor for engine exhaust " +
                        "\n -Temp sensor after HC heating system " +
                        "\n - Temp sensor after DPF " +
                        "\n - Active OBD codes on regeneration temperature. " +
                        "\n - Active OBD codes on HC injection fuel pressure", "Ok");
                }
                else if (status == 44)
                {
                    DisplayAlert("Alert", "Wait a while before trying again if an earlier regenration was just ended", "Ok");
                }
                else if (status == 45)
                {
                    DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again " +
                        "\n 2.Look for reason that will negatively affect normal warming of the system", "Ok");
                }
                else if (status == 46)
                {
                    DisplayAlert("Alert", "Leave test cell mode.", "Ok");
                }
                else if (status == 47)
                {
                    DisplayAlert("Alert", "Replace DPF filter", "Ok");
                }
                else if (status == 48)
                {
                    DisplayAlert("Alert", "Wait Remaining time before test is allowed.", "Ok");
                }

                else if (status == 49)
                {
                    DisplayAlert("Alert", "Wait Remaining time before test is allowed.", "Ok");
                }
                else if (status == 50)
                {
                    DisplayAlert("Alert", "Check engine cooling system", "Ok");
                }
                else if (status == 51)
                {
                    DisplayAlert("Alert", "Check ambient air temp,temperature sensor value and maximum allowed ambient air temp threshold for performing regeneration" +
                        " " +
                        "Move vehicle to a cooler area or await cooler condition. If ambient air temp sensor value is unreasonable,check sensor for faults", "Ok");
                }
                else if (status == 52)
                {
                    DisplayAlert("Alert", "Await De-ice mode end", "Ok");
                }
                else if (status == 126)
                {
                    DisplayAlert("Alert", "Test was completed with errors detected.", "Ok");
                }
            });

        }
        async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Runs twice, each time removing the page just below the current one, then pops
                // the current page. With stack [A,B,C,D] it goes [A,B,D], then [A,D], then [A].
                // Fewer than three pages makes the index invalid, and that exception is swallowed
                // here.
                for (int i = 1; i < 2 + 1; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception)
            {

            }
        }
        async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            // Stops the routine before leaving so no further responses reach this page; unlike the
            // OK and Back handlers, this one has no try/catch around the navigation.
            routineExecutor?.Stop();
            await DisplayAlert("Alert", "Take the neccessary action and resolve the faulty component ", "Ok");
            // Same three-page unwind as the OK handler, done only after the operator dismisses the
            // action alert.
            for (int i = 1; i < 2 + 1; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            await Navigation.PopAsync();

        }
        private async void BackClicked(object sender, EventArgs e)
        {
            try
            {
                // Stops first, then unwinds the same two underlying pages plus this one; a missing
                // executor or too short a stack does not raise an error out of this handler.
                routineExecutor?.Stop();
                for (int i = 1; i < 2 + 1; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception)
            {

            }
        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            // Unlike the other exit paths, this returns only to the page directly below, leaving
            // the rest of the stack in place.
            routineExecutor?.Stop();
            await Navigation.PopAsync();
        }
    }
}
