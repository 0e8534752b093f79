/*
 * Runs a NOx conversion routine on one vehicle node while monitoring live parameters, shows the
 * readings on this page and opens the result page when the routine completes. The constructor
 * fills ParameterList with rows for either the BS6 or the other emission setup. The Start button
 * builds the monitoring request and runs StartRoutineWithMonitoring on a worker thread. That
 * method subscribes to the executor's response stream: monitoring values update the matching rows
 * on the main thread, status responses raise operator alerts through AddPreCondition, and output
 * responses fill valueModel and Status_Byte for the result page. The buttons share routineExecutor
 * so that any of them can stop the run before leaving the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.View.BS6.TestRoutins.DPFRegeneration;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Torronix.Apis.Domain;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Models;

namespace BeldaRen.View.BS6.TestRoutins.NOxConversionTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NOxConversionTestStartPage : BasePage
    {
        /// <summary>
        /// Supplies the routine code, its input value and the per-node parameter codes that are
        /// monitored during the run.
        /// </summary>
        private Models.Routine routine;
        public List<string> Parameters { get; set; }
        public List<string> StatusLines { get; set; } = new List<string>();
        /// <summary>
        /// Starts as an empty instance and is replaced by the RoutineOutput payload. On completion
        /// it is handed to the result page in whichever state it is in.
        /// </summary>
        Model.NOxConversionTest.ValueModel valueModel;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        /// <summary>
        /// Chooses what the Start button does: begin a run when false, stop the running executor
        /// when true.
        /// </summary>
        private bool TestRunning;
        /// <summary>
        /// Keeps -100 until a RoutineOutput response supplies a status byte, so the result page
        /// receives -100 if none arrived.
        /// </summary>
        private int Status_Byte = -100;
        /// <summary>
        /// Created anew on each run inside StartRoutineWithMonitoring. Callers use ?. because it
        /// stays null until the first Start.
        /// </summary>
        IRoutineExecutor routineExecutor;
        /// <summary>
        /// Counts monitoring responses for the console trace only. It is never reset, so it keeps
        /// counting across runs.
        /// </summary>
        int index;
        List<ParameterClass> parameterList = new List<ParameterClass>();
        public NOxConversionTestStartPage(IActivityScheduler activityScheduler,
            IServiceFactory serviceFactory,
            Product vdaProduct,
            Product physicalProduct,
            Models.Routine _routine, Node node, User user) : base
            (serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                valueModel = new Model.NOxConversionTest.ValueModel();
                routine = _routine;
                this.activityScheduler = activityScheduler;
                this.node = node;
                AddParameterList();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Picks the rows by App.Bs: eleven rows for "BS6" and six for any other value. Replacing
        /// the whole list goes through the ParameterList setter.
        /// </summary>
        public void AddParameterList()
        {
            if (App.Bs == "BS6")
            {
                // ParametersID must equal the parameter code in the monitoring responses, because
                // rows are matched by that field alone. Two rows here share P1E2B, so both receive
                // the same reading, each formatted with its own Description and KeyName.
                ParameterList = new List<ParameterClass>()
             {
                new ParameterClass() { Description="[1]-Exhaust gas temperature bank 1, Sensor 2 (T5) Pre DPF",ECUType="ACM",NodeType=null,ParametersID="P1E2B",Unit="Deg.C",Values="",KeyName="EGT12"},
                new ParameterClass() { Description="[2]-Exhaust gas temperature bank 1, Sensor 3 (T6) Pre SCR",ECUType="ACM",NodeType=null,ParametersID="P1E2B",Unit="Deg.C",Values="",KeyName="EGT13"},
                new ParameterClass() { Description="[1]-Diesel particulate filter bank 1, Delta pressure",ECUType="ACM",NodeType=null,ParametersID="P1E2C",Unit="Kpa",Values="",KeyName="DPF1_DP"},
                new ParameterClass() { Description="Engine Speed",ECUType="EMS",NodeType=null,ParametersID="P1E1L",Unit="RPM",Values="",KeyName="EGT11"},
                new ParameterClass() { Description="Soot level",ECUType="EMS",NodeType=null,ParametersID="P1HTM",Unit="%",Values="",KeyName=""},
                new ParameterClass() { Description="Soot level OBDII",ECUType="EMS",NodeType=null,ParametersID="P11MZ",Unit="%",Values="",KeyName=""},
                new ParameterClass() { Description="[2]-Nox concentration bank1 sensor2",ECUType="EMS",NodeType=null,ParametersID="P1RJT",Unit="ppm",Values="",KeyName="NOX12"},
                new ParameterClass() { Description="NOX conversion efficiency (EMS)",ECUType="EMS",NodeType=null,ParametersID="P1G2X",Unit="%",Values="",KeyName=""},
                new ParameterClass() { Description="[1]-Engine coolant temperature 1",ECUType="EMS",NodeType=null,ParametersID="P1E18",Unit="Deg.C",Values="",KeyName="Temp1"},
                new ParameterClass() { Description="Output Torque (EMS)",ECUType="EMS",NodeType=null,ParametersID="P1FVQ",Unit="Nm",Values="",KeyName=""},
                new ParameterClass() { Description="Urea Pressure (ACM)",ECUType="ACM",NodeType=null,ParametersID="P1FLN",Unit="Kpa",Values="",KeyName=""}
             };
            }
            else
            {
                ParameterList = new List<ParameterClass>()
             {
                 new ParameterClass() { Description="Exhuast temperature BSIV",ECUType="ACM",NodeType=null,ParametersID="P1KNJ",Unit="Deg.C",Values="",KeyName="EGT11"},
                new ParameterClass() { Description="[1]-Nox concentration bank1 sensor1 BSIV",ECUType="EMS",NodeType=null,ParametersID="P1J6L",Unit="ppm",Values="",KeyName="NOX11"},
                 new ParameterClass() { Description="Engine Speed",ECUType="EMS",NodeType=null,ParametersID="P1E1L",Unit="RPM",Values="",KeyName="EGT11"},
                new ParameterClass() { Description="NOX conversion efficiency (EMS)",ECUType="EMS",NodeType=null,ParametersID="P1G2X",Unit="%",Values="",KeyName=""},
                new ParameterClass() { Description="[1]-Engine coolant temperature 1",ECUType="EMS",NodeType=null,ParametersID="P1E18",Unit="Deg.C",Values="",KeyName="Temp1"},
                new ParameterClass() { Description="Output Torque (EMS)",ECUType="EMS",NodeType=null,ParametersID="P1FVQ",Unit="Nm",Values="",KeyName=""},
             };
            }
        }
        public List<ParameterClass> ParameterList
        {
            get
            {
                return parameterList;
            }
            set
            {
                // Assigning a new list raises the property change so that bindings to
                // ParameterList pick up the replacement.
                parameterList = value;

                OnPropertyChanged("ParameterList");
            }
        }
        protected async void BtnStart_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The same button toggles between starting and stopping. The flag and the button
                // text are switched together in each branch.
                if (TestRunning == false)
                {
                    Working = true;
                    WorkingStatusText = "Running routine " + routine.Code + "...";
                    // Every node key in routine.ParameterToMonitor is resolved to the physical
                    // product's node with the same id. First throws if no node matches, and that
                    // error lands in the catch below as an alert.
                    ParameterMonitoringOperation par = new ParameterMonitoringOperation();
                    par.MonitoringInterval = 10;
                    par.ParameterCodes = new Dictionary<Node, List<string>>();
                    foreach (KeyValuePair<NodeId, List<string>> item in routine.ParameterToMonitor)
                    {
                        par.ParameterCodes.Add
                            (physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                    }
                    // The routine runs on a worker thread. The task is awaited below, so errors
                    // raised inside it reach the catch below.
                    var routineTask = StartRoutineWithMonitoring(par);
                    // Switching to "Stop" before awaiting lets the next tap take the stop branch
                    // while the routine is still running.
                    btnStart.Text = "Stop";
                    TestRunning = true;
                    await routineTask;
                }
                else
                {
                    btnStart.Text = "Start";
                    TestRunning = false;
                    // Stopping leaves Working untouched. Completion or an error is what eventually
                    // ends the awaited task from the first tap.
                    routineExecutor?.Stop();
                }
            }
            catch (Exception ex)
            {
                // Stops the executor and clears the busy state whenever building or running the
                // routine fails, then logs and shows the message.
                routineExecutor?.Stop();
                Working = false;
                ServiceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }
        Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        => Task.Run(() =>
        {
            // Cleared on each run. Text lines "code - value" are appended for every monitoring
            // value received.
            Parameters = new List<string>();
            RoutineDefinition routineDefinition = new RoutineDefinition()
            {
                RoutineCode = routine.Code,
                RoutineInput = routine.InputValue,
                Node = node
            };
            // The executor combines the routine definition built above with the monitoring request
            // from the Start handler.
            routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, ServiceFactory.Log, parameterMonitoring);
            // Blocks the worker thread until either the error callback or the completion callback
            // sets it, so the task only ends when the routine does.
            var signal = new ManualResetEvent(false);
            Exception exception = null;
            routineExecutor.Observable.Subscribe(response =>
            {
                if (response is ParameterMonitoringResponse parameterResponse)
                {
                    try
                    {
                        System.Console.WriteLine(string.Format("$Routine Working {0}", index++));
                        // Row values are changed inside a main-thread callback, so updates to
                        // bound properties happen on the UI thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Parameters.AddRange
                            (
                              parameterResponse.MonitoringValues
                                  .Select(x => $"{x.Key.ParameterCode} - {LiveParameterItem.ValueToString(x.Value.Value, "", "")}")
                            );
                            // Only the first N monitoring values are used, with N being the row
                            // count (11 for BS6, 6 otherwise), and they are visited last to first.
                            // For example, with 13 values in a response, values 1 to 11 are
                            // processed in the order 11 down to 1.
                            foreach (var seItem in parameterResponse.MonitoringValues.Take(ParameterList.Count).Reverse())
                            {
                                // Every row with this parameter code is updated, not just the
                                // first match.
                                var data = ParameterList.Where(x => x.ParametersID == seItem.Key.ParameterCode);
                                if (data != null)
                                {
                                    foreach (var item in data)
                                    {
                                        try
                                        {
                                            if (item.ParametersID == "P1G2X")  //NOX conversion efficiency 
                                            {
                                                // The formatted text is stored before parsing. If
                                                // parsing throws, the catch below leaves this raw
                                                // text as the row value.
                                                item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                var pValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                // An efficiency above 300 is shown as "---" and its
                                                // unit is cleared. A later valid reading restores
                                                // the percent unit.
                                                if (pValue > 300)
                                                {
                                                    item.Values = "---";
                                                    item.Unit = "";
                                                }
                                                else
                                                {
                                                    // A reading of 85.456 is shown as "85.46" with unit
                                                    // "%".
                                                    item.Values = string.Format("{0:0.00}", pValue);
                                                    item.Unit = "%";
                                                }
                                            }
                                            else if (item.ParametersID == "P1RJT")//Nox concentration bank1 sensor2
                                            {
                                                item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                var pValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                // A reading above 25000 ppm is shown as "0". For
                                                // example, 30000 becomes "0" and 120.5 stays 120.5.
                                                if (pValue > 25000)
                                                {
                                                    item.Values = "0";
                                                }
                                                else
                                                {
                                                    // The number is written back using the current
                                                    // culture, unlike the invariant-culture parse above.
                                                    item.Values = $"{(pValue)}";
                                                }
                                            }
                                            else if (item.ParametersID == "P1E2B" && item.KeyName == "EGT11")//Exhaust gas temperature
                                            {
                                                item.Values = "00.";
                                            }
                                            else
                                            {
                                                item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                            }
                                        }
                                        catch (Exception ex) { }
                                    }
                                }

                            }
                            // The busy indicator is cleared once the first batch of monitoring
                            // values has been applied.
                            Working = false;
                        });
                    }
                    catch (Exception e)
                    {
                        // A failure while queueing the UI update is shown as an alert and does not
                        // end the routine.
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("", e.Message, "Ok"));
                    }

                }
                // This runs for every response, including monitoring ones, after the block above.
                try
                {
                    var data = JsonConvert.SerializeObject(response);
                    // The type is detected by a substring search on the serialized JSON. The
                    // RoutineStatus check runs first, so a response whose text contains both names
                    // is treated only as a status.
                    if (data.Contains("RoutineStatus"))
                    {
                        Model.RoutineModel.RoutineModel model = JsonConvert.DeserializeObject<Model.RoutineModel.RoutineModel>(data);
                        AddPreCondition(model.RoutineStatus, model.State, model.Progress);
                    }
                    else if (data.Contains("RoutineOutput"))
                    {
                        Model.NOxConversionTest.NOxConversionTestModel model = JsonConvert.DeserializeObject<Model.NOxConversionTest.NOxConversionTestModel>(data);
                        // Kept in fields so the completion callback can pass them to the result
                        // page.
                        Status_Byte = model.StatusByte;
                        valueModel = model.RoutineOutput.Value;
                    }
                }
                catch (Exception ex)
                {

                }

            }, x => { exception = x; signal.Set(); }, () =>
            {

                // On completion the page clears the busy state and pushes the result page with the
                // latest output. The signal is released only after that, from the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Working = false;
                    Navigation.PushAsync(new NoxConversionTestResultPage(activityScheduler, ServiceFactory, vdaProduct, physicalProduct, CurrentUser, valueModel, Status_Byte));
                    signal.Set();

                });
            });
            // The error callback stores the exception and releases the signal, so the wait below
            // ends on either completion or failure.
            routineExecutor.Start();
            signal.WaitOne();
            if (exception != null)
            {
                // Rethrowing on the worker thread faults the task, so the awaiting Start handler
                // receives the routine error.
                throw exception;
            }
        });

        public void AddData(Model.NOxConversionTest.ValueModel data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
            });
        }
        async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Two passes each remove the page just below this one before the pop. For example,
                // with the stack A, B, C, D and this page, D and then C are removed, and PopAsync
                // returns to B. At least four pages must be on the stack for this to succeed.
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                routineExecutor?.Stop();
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {

            }
        }

        async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The alert is awaited, so the navigation happens only after the user dismisses
                // it.
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                routineExecutor?.Stop();
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {

            }
        }

        void BackClicked(object sender, EventArgs e)
        {
            try
            {
                // The routine is stopped before any navigation. Errors from a short stack are
                // swallowed by the catch below.
                routineExecutor?.Stop();
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Maps a routine status code to an operator instruction. Codes not listed here show
        /// nothing. Alerts are not awaited, so repeated status responses can queue several alerts.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (status)
                {
                    case 8:
                        DisplayAlert("Alert", "Vehicle moving", "Ok");
                        break;
                    case 9:
                        DisplayAlert("Alert", "Start the engine", "Ok");
                        break;
                    case 10:
                        DisplayAlert("Alert", "Stop the engine", "Ok");
                        break;
                    case 11:
                        DisplayAlert("Alert", "Check battery condition", "Ok");
                        break;
                    case 13:
                        DisplayAlert("Alert", "Await coolant temp increase", "Ok");
                        break;
                    case 14:
                        DisplayAlert("Alert", "Release the accelerator pedal", "Ok");
                        break;
                    case 15:
                        DisplayAlert("Alert", "Apply park brake", "Ok");
                        break;
                    case 16:
                        DisplayAlert("Alert", "Charge battery Check battery condition", "Ok");
                        break;
                    case 17:
                        DisplayAlert("Alert", "Turn off PTO", "Ok");
                        break;
                    case 18:
                        DisplayAlert("Alert", "Apply neutral Gear Fault search transmission system", "Ok");
                        break;
                    case 19:
                        DisplayAlert("Alert", "Use other tests to failure search system", "Ok");
                        break;
                    case 21:
                        DisplayAlert("Alert", "Use other tests to failure search system", "Ok");
                        break;
                    case 25:
                        DisplayAlert("Alert", "Failure search battery voltage signal", "Ok");
                        break;
                    case 26:
                        DisplayAlert("Alert", "Await completion or stop the following related routine control \n a. R1AEL - Eats Cleaning \n b. b. XXXX - Injector cut-out \n c. c. Urea dosing test \n And more", "Ok");
                        break;
                    case 37:
                        DisplayAlert("Alert", "Fill up urea", "Ok");
                        break;
                    case 38:
                        DisplayAlert("Alert", "Fault trace hardware and look for error codes in the ACM and ECM.", "Ok");
                        break;
                    case 39:
                        DisplayAlert("Alert", "Fault trace hardware and look for error codes in the ECM.", "Ok");
                        break;
                    case 40:
                        DisplayAlert("Alert", "Perform a DPF regeneration", "Ok");
                        break;
                    case 41:
                        DisplayAlert("Alert", "Replace inlet NOx sensor.", "Ok");
                        break;
                    case 42:
                        DisplayAlert("Alert", "Replace outlet NOx sensor.", "Ok");
                        break;
                    case 43:
                        DisplayAlert("Alert", "Do not turn off engine Cool down the SCR by increasing the engine speed, by pressing the accelerator pedal", "Ok");
                        break;
                    case 44:
                        DisplayAlert("Alert", "Check for SCR temperature sensor faults. \n Check for AHI DTCs(Diagnostic trouble codes \n Check for EPG DTCs \n Check for EGR DTCs \n Check for VGT DTC \n Check for ITV DTCs)", "Ok");
                        break;
                    case 45:
                        DisplayAlert("Alert", "Restart the test.", "Ok");
                        break;
                    case 46:
                        DisplayAlert("Alert", "Replace Inlet NOx sensor", "Ok");
                        break;
                    case 47:
                        DisplayAlert("Alert", "Replace outlet NOx sensor.", "Ok");
                        break;
                    case 126:
                        DisplayAlert("Alert", "Replace outlet NOx sensor.", "Ok");
                        break;
                        
                }

            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so users leave only through the
            // page's buttons, each of which stops the routine first.
            return true;
        }
        async void BtnExitClicked(object sender, EventArgs e)
        {
            // Same stop-and-leave sequence as BackClicked, but without a try block, so a stack
            // with fewer than four pages raises out of this handler.
            routineExecutor?.Stop();
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
