/*
 * Runs a fan speed test routine for a product and turns its numeric output into a result model for
 * display. Construction stores the scheduler, products, routine and node, then starts the test at
 * once. StartRoutineWithMonitoring gets a routine executor and wires three handlers: a monitoring
 * handler that feeds live values to the view model's gauge, and a result handler and a finish
 * handler that decode the uint output slot by slot. It then starts the executor. The finish
 * handler either shows a status-specific dialog and unwinds the navigation stack, or builds the
 * Value model and opens the result page modally. The Stop, Exit and hardware back paths call Stop
 * on the shared executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Timer = System.Timers.Timer;
using BeldaRen.Services.AutoSysAPCI;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using BeldaRen.Helpers;
using BeldaRen.ViewModels.BS6.TestRoutineViewmodel.FanSpeedTest_OBDII;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Factory;
using BeldaRen.Model.CompressionTestM;
using BeldaRen.Model.FanSpeedTest_OBDII;
using Value = BeldaRen.Model.FanSpeedTest_OBDII.Value;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using User = Torronix.Apis.Security.Users.User;



namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FanSpeedTestStart_OBDII_Page : BasePage
    {
        public List<string> Parameters { get; set; }
        private bool returnValue = true;
        /// <summary>
        /// Supplies ParameterToMonitor when the monitoring set is built and Code when the executor
        /// is requested, so it must be assigned before the test starts.
        /// </summary>
        private Routine routine;
        /// <summary>
        /// Holds the same product the base page receives as physicalProduct. Its ProductId selects
        /// the executor, and its ProductCategoryId is passed along when monitoring messages are
        /// turned into a Value.
        /// </summary>
        private readonly Product _product;
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// The node on which the routine is run. It is separate from the nodes collected into the
        /// monitoring dictionary, which come from physicalProduct.Nodes.
        /// </summary>
        private readonly Node node;
        private int RoutineTime;
        private bool showFirstTimeSms;
        private bool IsRoutineStart;
        /// <summary>
        /// Shared by all three handlers and the dialog callbacks. The monitoring handler overwrites
        /// it with each live sample, and the success branches replace it with a parsed result, so a
        /// dialog callback passes on whatever was written last. On the 126, 127 and 19 exits it
        /// still holds the last monitoring sample, or null if none arrived.
        /// </summary>
        private Value valueModel;
        /// <summary>
        /// Null until the worker in StartRoutineWithMonitoring assigns it. Every stop path uses the
        /// null-conditional call, so stopping before that point does nothing.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        /// <summary>
        /// No code on this page assigns it after initialisation, so the result page always receives
        /// -100 from here.
        /// </summary>
        int Status_Byte = -100;
        /// <summary>
        /// A single view model for the page's lifetime. The handlers write both its
        /// _ParameterModel.Value and its gauge state.
        /// </summary>
        private FanSpeedTest_OBDII_ViewModel ViewModel { get; } = new FanSpeedTest_OBDII_ViewModel();
        /// <summary>
        /// Only the success path of the finish handler appends to it: a blank line, two fixed
        /// lines, then nine slot lines from BinaryCheck. Nothing here clears it, so a second
        /// successful finish would add twelve more lines after the first twelve.
        /// </summary>
        public List <string> StatusLines { get; set; } = new List<string>();
        StackLayout mainStack = new StackLayout() { Spacing = 15, Orientation = StackOrientation.Vertical };
        int ij = 0;

        /// <summary>
        /// The caller passes two products: vdaProduct goes only to the base page, while
        /// physicalProduct is kept both by the base page and in _product. An exception anywhere in
        /// this body, including InitializeComponent, is swallowed and leaves the page without a
        /// started test.
        /// </summary>
        public FanSpeedTestStart_OBDII_Page(IActivityScheduler activityScheduler ,IServiceFactory serviceFactory, Product vdaProduct,  Product physicalProduct, Routine _routine, Node node, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {

            // Must run before BtnStart_Clicked, whose catch block touches btnStop.
            InitializeComponent();
          
            // These fields are set before the start call below because the start path reads
            // routine, and the executor set-up reads _product and node.
            routine = _routine;
            this.activityScheduler = activityScheduler;
            this.node = node;
            _product = physicalProduct;
            // Starts the test as soon as the page is built. The method is async void, so
            // exceptions after its first await do not reach this try block.
            BtnStart_Clicked();
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// DisplayAlert returns true for the accept button, here Ok, and only then is the executor
        /// asked to stop. Cancel leaves the test running.
        /// </summary>
        private async void BtnStop_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Stop is only requested. The outcome is still reported through
                // RoutineFinishedHandler.
                if (await DisplayAlert("message", "Do you want to stop test routine.", "Ok", "Cancel"))
                {
                    routineExecutor?.Stop();
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes to the log, while the
                // user sees only the message.
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Called from the constructor rather than by a button event, hence no sender parameter.
        /// Its only await is in the catch block, so on the normal path the whole body runs before
        /// the constructor returns.
        /// </summary>
        private async void BtnStart_Clicked()
        {
            try
            {
                // Set before the monitoring set is built, so the busy indicator and status text
                // show during set-up.
                Working = true;
                WorkingStatusText = "Test in process";

                // IsRoutineStart is never set to true on this page, so this branch always runs.
                // The inner check in the else branch repeats the same condition.
                if (!IsRoutineStart)
                {
                    // Samples every 10 units of the scheduler's interval, for each node the
                    // routine lists.
                    var parameterMonitoring = new ParameterMonitoringOperation // define the parameter monitoring
                    {
                        MonitoringInterval = 10,
                        
                        ParameterCodes = new Dictionary<Node, List<string>>()
                    };

                    // Each routine parameter entry becomes one dictionary entry keyed by the
                    // matching physical node. If two entries resolve to the same node,
                    // Dictionary.Add throws an ArgumentException, which the catch below also
                    // reports. An empty ParameterToMonitor leaves the dictionary empty without
                    // error.
                    foreach (var item in routine.ParameterToMonitor)
                    {
                        // First() throws if the physical product has no node with a matching id.
                        // The catch below reports that under the "Routine stop error" title.
                        parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                    }
                    // Working is cleared once the routine is started. The test itself keeps
                    // running and reports through the callbacks of TaskForKeepReading, which
                    // enable Stop and hand the routine's result to the result page.
                    TaskForKeepReading();
                    Working = false;
                }
                else
                {
                    if (!IsRoutineStart)
                    {
                        routineExecutor?.Stop();
                        btnStop.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failed set-up no routine is treated as running, so the busy state is
                // cleared and Stop is disabled before the error is logged and shown.
                Working = false;
                btnStop.IsEnabled = false;
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Each call starts its own timer. Every timer toggles the same txtMessage, so two calls
        /// would leave two timers flipping one label.
        /// </summary>
        public void ShowHideMessage()
        {
            // Toggles the message's visibility every 500 ms. The timer repeats while returnValue
            // is true; nothing on this page sets it to false.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // One tick hides a visible label and the next shows it again, so a full blink
                    // cycle takes one second.
                    if (txtMessage.IsVisible == true)
                    {
                        txtMessage.IsVisible = false;
                    }
                    else
                    {
                        txtMessage.IsVisible = true;
                    }
                });
                // Device.StartTimer reschedules the callback while it returns true and stops once
                // it returns false.
                return returnValue;
            });
        }

        /// <summary>
        /// The returned task completes once the worker has created the executor, set its handlers
        /// and called Start. The test's outcome is not returned through this task; it arrives only
        /// through the handlers set here.
        /// </summary>
        private async Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // The executor is created on a worker thread. Its handlers may therefore run off the
            // UI thread, which is why the gauge update is marshalled.
            await Task.Run(() =>
            {
                // create an executer
                routineExecutor = activityScheduler.GetRoutineExecutor(_product.ProductId, parameterMonitoring, routine.Code, node.NodeId);

                // Define our listeners
                // Here we use a lambda expression to define our behavior when we receive updated monitoring data
                routineExecutor.ParameterMonitoringHandler = (message, additional) =>
                {
                    
                    // The model is stored on the view model from the callback thread, and only the
                    // visual update goes through the main thread.
                    valueModel = Router.GetMonitoringValueModel<Value>(_product.ProductCategoryId, message);
                    ViewModel._ParameterModel.Value = valueModel;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Nothing on this page sets ShowGuage back to false, so the gauge stays
                        // visible after the first sample.
                        ViewModel.ShowGuage = true;
                        ViewModel.UpdateParameter(valueModel);
                    });
                };

                // The view is cast to RoutineOutput<uint>, and any other type throws
                // InvalidCastException inside the callback. Every slot is converted with
                // uint.ToString, so result holds decimal text such as "42". The data must have at
                // least 23 entries, because slots up to 22 are read on the success path.
                routineExecutor.RoutineResultHandler = (view) =>
                {

                    string[] result = null;
                    var Resultdata = (RoutineOutput<uint>)view;
                    // Data[5] holds the routine's status code. 127 and 126 end here without
                    // building a result, because RoutineFinishedHandler shows the dialog and
                    // navigation for those codes; handling them in both places would open two
                    // dialogs.
                    if (Resultdata.Data[5] == 127)
                    {
                        result = ((uint[])Resultdata.Data).Select(value => value.ToString()).ToArray();
                        return;
                    }
                    else if (Resultdata.Data[5] == 126)
                    {
                        result = ((uint[])Resultdata.Data).Select(value => value.ToString()).ToArray();
                        return;
                    }
                    else
                    {
                        result = ((uint[])Resultdata.Data).Select(value => value.ToString()).ToArray();
                    }
                    // Only status 0 goes on to build the result model. Any other code that is not
                    // 126 or 127 falls through and does nothing in this handler.
                    if (result[5] == "0")
                    {
                        string mildew_level = null;
                        // Slot 9 is compared as a number against the range 2^0 to 2^6, that is 1
                        // to 64 inclusive, and not tested bit by bit. For example, 32 gives
                        // Normal, while 0 or 65 gives Poor.
                        double Status_Byteee = Convert.ToDouble(result[9]);
                        double Test_Status_Byte = Math.Pow(2, 0);
                        double Test_Status_Byte_T = Math.Pow(2, 6);
                        if ((Status_Byteee >= Test_Status_Byte) && (Status_Byteee <= Test_Status_Byte_T))
                        {
                            mildew_level = "Normal";
                        }
                        else
                        {
                            mildew_level = "Poor";
                        }
                        // Slot layout used here and in the finish handler: 10 start engine speed,
                        // 15 end engine speed, 13 gear ratio, 11 and 12 start and end coolant
                        // temperature, 14 and 16 the two fan frequencies, and 17 to 22 clutch set
                        // point, step speeds, speed change and step times. Here every value stays
                        // raw decimal text, whereas the finish handler formats slots 13, 14 and 16
                        // to two decimals.
                        string Start_Engine_Speed = result[10];
                        string End_Engine_Speed = "";
                        // An absent slot is shown as "0" rather than left null, so the result page
                        // always has text to display. The same applies to slots 13, 11 and 12
                        // below.
                        if (result[15] == null)
                        {
                            End_Engine_Speed = "0";
                        }
                        else
                        {
                            End_Engine_Speed = result[15];
                        }
                        string Fan_Gear_Ratio = "";
                        if (result[13] == null)
                        {
                            Fan_Gear_Ratio = "0";
                        }
                        else
                        {
                            Fan_Gear_Ratio = result[13];
                        }

                        string Start_of_test_coolant_temperature = null;
                        if (result[11] == null)
                        {
                            Start_of_test_coolant_temperature = "0";
                        }
                        else
                        {
                            Start_of_test_coolant_temperature = result[11];
                        }
                        string End_of_test_coolant_temperature = null;
                        if (result[12] == null)
                        {
                            End_of_test_coolant_temperature = "0";
                        }
                        else
                        {
                            End_of_test_coolant_temperature = result[12];
                        }
                        string Fan_Speed_1_Hz = result[14];
                        string Fan_Speed_2_Hz = result[16];
                        string Test_clutch_set_point = result[17];
                        string Step_1_Fan_rotation_speed = result[18];
                        string Step_2_Fan_rotation_speed = result[19];
                        string Change_of_Fan_speed_at_step_transition = result[20];
                        string Step_1_Fan_dynamic_time = result[21];
                        string Step_2_Fan_dynamic_time = result[22];

                        // Replaces any live sample held in valueModel with the parsed result,
                        // which the OK callback then hands to the result page.
                        valueModel = new Value()
                        {
                             
                            mildew_level = mildew_level,
                            Start_Engine_Speed = Start_Engine_Speed,
                            End_Engine_Speed = End_Engine_Speed,
                            Fan_Gear_Ratio = Fan_Gear_Ratio,
                            Start_of_test_coolant_temperature = Start_of_test_coolant_temperature,
                            End_of_test_coolant_temperature = End_of_test_coolant_temperature,
                            Fan_Speed_1_Hz = Fan_Speed_1_Hz,
                            Fan_Speed_2_Hz = Fan_Speed_2_Hz,
                            Target_Clutch_Set_Point = Test_clutch_set_point,
                            Fan_Speed_Step_1 = Step_1_Fan_rotation_speed,
                            Fan_Speed_Step_2 = Step_2_Fan_rotation_speed,
                            Speed_Diff_Between_Step_1_and_Step_2 = Change_of_Fan_speed_at_step_transition,
                            Time_to_Reach_Fan_Speed_Step_1_Transition = Step_1_Fan_dynamic_time,
                            Time_to_Reach_Fan_Speed_Step_2_Transition = Step_2_Fan_dynamic_time
                        };
                        // This dialog is built on the scheduler's thread inside Task.Run and not
                        // marshalled to the main thread.
                        XF.Material.Forms.UI.Dialogs.AlertDialog.Build()
                                       .SetOkayText("OK")
                                       .SetCancelable(false)
                                       .SetContent("Completed successfully")
                                       .AndCallbackOkay(async (arg1, arg2) =>
                                       {
                                           // Stores the result model on the view model just before
                                           // navigation.
                                           ViewModel._ParameterModel.Value = valueModel;

                                           // The result page receives this page's scheduler,
                                           // service factory, both products, user, the parsed
                                           // model and Status_Byte.
                                           var calculationRoutinePage = new FanSpeed_OBDI_TestResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user, valueModel, Status_Byte);
                                           // Awaited and modal, so this page stays on the
                                           // navigation stack beneath the result page.
                                           await Navigation.PushModalAsync(calculationRoutinePage);
                                       });

                    }
                };
                // Called when the routine ends. It classifies the end by Data[5]: 127, 126 and 19
                // exit through a message and navigation back. Any other value with a result is
                // treated as a completed test and parsed, and no result at all ends in the fault
                // dialog.
                routineExecutor.RoutineFinishedHandler = (message) =>
                {

                    // A missing message or one with no result is treated as an interruption and
                    // goes to the else branch further down.
                    if (message != null && message.HasResult)
                    {
                        string outputstringTrue = message.Result.Data[3].ToString();
                        string error = outputstringTrue;
                        string[] result = null;
                        // message.Result must be a RoutineOutput<uint>; otherwise this cast throws
                        // InvalidCastException inside the callback, after Data[3] has already been
                        // read.
                        var Resultdata = (RoutineOutput<uint>)message.Result;
                        // Codes 127, 126 and 19 each show their own message, clear the working
                        // state and return early. They skip precondition parsing and the slot
                        // conversion, which assume the slot layout of a completed test.
                        if (Resultdata.Data[5] == 127)
                        {
                            result = ((uint[])Resultdata.Data).Select(value => value.ToString()).ToArray();
                            Working = false;
                            WorkingStatusText = "Test completed";
                            XF.Material.Forms.UI.Dialogs.AlertDialog.Build()
                              .SetOkayText("OK")
                              .SetCancelable(false)
                              .SetContent("Idle engine detected")
                              .AndCallbackOkay(async (arg1, arg2) =>
                              {
                                  // On this path valueModel still holds the last monitoring
                                  // sample, or null if no sample arrived.
                                  ViewModel._ParameterModel.Value = valueModel;
                                  // Removes the two pages directly beneath this one (index Count -
                                  // 2 each pass, so j = 1 and 2), then pops this page; the user
                                  // lands three levels back, on the page that opened the routine
                                  // list.
                                  for (int j = 1; j < 3; j++)
                                  {
                                      Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                  }
                                  // PopAsync is not awaited, so the callback returns before the
                                  // pop completes.
                                  Navigation.PopAsync();
                              });
                            return;
                        }
                        else if (Resultdata.Data[5] == 126)
                        {
                            result = ((uint[])Resultdata.Data).Select(value => value.ToString()).ToArray();
                            Working = false;
                            WorkingStatusText = "Test completed";
                            XF.Material.Forms.UI.Dialogs.AlertDialog.Build()
                           .SetOkayText("OK")
                           .SetCancelable(false)
                           .SetContent("Air compressor is not installed")
                           .AndCallbackOkay(async (arg1, arg2) =>
                           {
                               ViewModel._ParameterModel.Value = valueModel;
                               for (int j = 1; j < 3; j++)
                               {
                                   Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                               }
                               Navigation.PopAsync();
                           });
                            return;
                        }
                        else if (Resultdata.Data[5] == 19)
                        {
                            result = ((uint[])Resultdata.Data).Select(value => value.ToString()).ToArray();
                            Working = false;
                            WorkingStatusText = "Test completed";
                            XF.Material.Forms.UI.Dialogs.AlertDialog.Build()
                           .SetOkayText("OK")
                           .SetCancelable(false)
                           .SetContent("Test Failure. Repeat the test by restarting the engine.")
                           .AndCallbackOkay(async (arg1, arg2) =>
                           {
                               ViewModel._ParameterModel.Value = valueModel;
                               for (int j = 1; j < 3; j++)
                               {
                                   Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                               }
                               Navigation.PopAsync();
                           });
                            return;
                        }
                        else
                        {
                            result = ((uint[])Resultdata.Data).Select(value => value.ToString()).ToArray();
                        }
                        // Reached for every Data[5] other than 127, 126 and 19, including nonzero
                        // codes. Unlike RoutineResultHandler, no check for "0" guards the parsing
                        // below.
                        Working = false;
                        WorkingStatusText = "Test completed";
                        UpdateObdButtonContent();
                        string outputstring = message.Result.Data[5].ToString();

                        // Set before parsing. No other code on this page reads ij.
                        ij = 4;
                        // Data[8] is the end-of-test condition code. When it is one of the
                        // precondition failures listed below, no quality level is computed.
                        int Test_end_test_condition = (int)message.Result.Data[8];
                        string[] strr = null;
                                // .Result blocks the callback until the task finishes.
                                // AddPreCondition contains no await, so it completes
                                // synchronously. Only the first argument, Data[6], chooses the
                                // message; the other two are ignored.
                                strr = AddPreCondition((int)message.Result.Data[6], (int)message.Result.Data[7], (int)message.Result.Data[8]).Result;

                        string hrbValueText = "HRB value is : " + message.Result.Data[10].ToString();

                        // A blank spacer line comes first, then the fixed success text, whatever
                        // the status code was.
                        StatusLines.Add("  ");
                        StatusLines.Add("Success");
                        StatusLines.Add("Test Completed successfully");
                        // Slots 5 to 13 are converted to int before they are recorded. A uint
                        // above int.MaxValue, such as 4294967295, makes Convert.ToInt32 throw
                        // OverflowException and stops the handler before the result model is
                        // built.
                        BinaryCheck(Convert.ToInt32(result[5]), Convert.ToInt32(result[6]), Convert.ToInt32(result[7]), Convert.ToInt32(result[8]),
                        Convert.ToInt32(result[9]), Convert.ToInt32(result[10]), Convert.ToInt32(result[11]), Convert.ToInt32(result[12]), Convert.ToInt32(result[13]));



                        // The quality level depends first on slot 8, the end-of-test condition,
                        // and only otherwise on the range of slot 9.
                        string mildew_level = null;
                        // These are the same codes AddPreCondition reports as precondition or
                        // environment failures (8..19, 21, 24..26, 37..44). The level is then the
                        // literal text "null", not a null reference.
                        if (Test_end_test_condition == 8 || Test_end_test_condition == 9 || Test_end_test_condition == 10 
                            || Test_end_test_condition == 11 || Test_end_test_condition == 12 
                            || Test_end_test_condition == 13 || Test_end_test_condition == 14 || Test_end_test_condition == 15 
                            || Test_end_test_condition == 16 || Test_end_test_condition == 17 || Test_end_test_condition == 18 
                            || Test_end_test_condition == 19 || Test_end_test_condition == 21 || Test_end_test_condition == 24 
                            || Test_end_test_condition == 25 || Test_end_test_condition == 26 || Test_end_test_condition == 37 
                            || Test_end_test_condition == 38 || Test_end_test_condition == 39 || Test_end_test_condition == 40 
                            || Test_end_test_condition == 41 || Test_end_test_condition == 42 || Test_end_test_condition == 43 || Test_end_test_condition == 44)
                        {
                            mildew_level = "null";
                        }
                        else
                        {
                            // Same 1..64 window as in RoutineResultHandler, but with the labels
                            // "GOOD"/"POOR" instead of "Normal"/"Poor".
                            double Status_Byteee = Convert.ToDouble(result[9]);
                            double Test_Status_Byte = Math.Pow(2, 0);
                            double Test_Status_Byte_T = Math.Pow(2, 6);
                            if ((Status_Byteee >= Test_Status_Byte) && (Status_Byteee <= Test_Status_Byte_T))
                            {
                                mildew_level = "GOOD";
                            }
                            else
                            {
                                mildew_level = "POOR";
                            }
                        }
                        

                        // Same slot layout as in RoutineResultHandler; only the formatting of
                        // slots 13, 14 and 16 differs.
                        string Start_Engine_Speed = result[10];
                        string End_Engine_Speed = "";
                        if (result[15] == null)
                        {
                            End_Engine_Speed = "0";
                        }
                        else
                        {
                            End_Engine_Speed = result[15];
                        }
                        string Fan_Gear_Ratio = "";
                        if (result[13] == null)
                        {
                            Fan_Gear_Ratio = "0";
                        }
                        else
                        {
                            // Formats the gear ratio with two decimals, so "3" becomes "3.00".
                            // Parsing and formatting use the current culture, so the decimal
                            // separator can be a comma on some devices.
                            Fan_Gear_Ratio = Convert.ToDouble(result[13]).ToString("F2");
                        }

                        string Start_of_test_coolant_temperature = null;
                        if (result[11] == null)
                        {
                            Start_of_test_coolant_temperature = "0";
                        }
                        else
                        {
                            Start_of_test_coolant_temperature = result[11];
                        }
                        string End_of_test_coolant_temperature = null;
                        if (result[12] == null)
                        {
                            End_of_test_coolant_temperature = "0";
                        }
                        else
                        {
                            End_of_test_coolant_temperature = result[12];
                        }
                        // Both fan frequencies are formatted to two decimals and must be present.
                        // A null here becomes 0 and shows as "0.00".
                        string Fan_Speed_1_Hz = Convert.ToDouble(result[14]).ToString("F2");
                        string Fan_Speed_2_Hz = Convert.ToDouble(result[16]).ToString("F2");
                        // Slots 17 to 22 are passed on as raw decimal text without formatting.
                        string Test_clutch_set_point = result[17];
                        string Step_1_Fan_rotation_speed = result[18];
                        string Step_2_Fan_rotation_speed = result[19];
                        string Change_of_Fan_speed_at_step_transition = result[20];
                        string Step_1_Fan_dynamic_time = result[21];
                        string Step_2_Fan_dynamic_time = result[22];
                        // This model, with GOOD, POOR or the text "null" as its level, is what the
                        // result page receives.
                        valueModel = new Value()
                        {
                            
                            mildew_level = mildew_level,
                            Start_Engine_Speed = Start_Engine_Speed,
                            End_Engine_Speed = End_Engine_Speed,
                            Fan_Gear_Ratio = Fan_Gear_Ratio,
                            Start_of_test_coolant_temperature = Start_of_test_coolant_temperature,
                            End_of_test_coolant_temperature = End_of_test_coolant_temperature,
                            Fan_Speed_1_Hz = Fan_Speed_1_Hz,
                            Fan_Speed_2_Hz = Fan_Speed_2_Hz,
                            Target_Clutch_Set_Point = Test_clutch_set_point,
                            Fan_Speed_Step_1 = Step_1_Fan_rotation_speed,
                            Fan_Speed_Step_2 = Step_2_Fan_rotation_speed,
                            Speed_Diff_Between_Step_1_and_Step_2 = Change_of_Fan_speed_at_step_transition,
                            Time_to_Reach_Fan_Speed_Step_1_Transition = Step_1_Fan_dynamic_time,
                            Time_to_Reach_Fan_Speed_Step_2_Transition = Step_2_Fan_dynamic_time

                        };
                        // Unlike the 126, 127 and 19 paths, success does not unwind the stack; the
                        // result page is pushed on top of this one.
                        XF.Material.Forms.UI.Dialogs.AlertDialog.Build()
                                              .SetOkayText("OK")
                                              .SetCancelable(false)
                                              .SetContent("Completed successfully")
                                              .AndCallbackOkay(async (arg1, arg2) =>
                                              {
                                                  ViewModel._ParameterModel.Value = valueModel;

                                                  var calculationRoutinePage = new FanSpeed_OBDI_TestResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user, valueModel, Status_Byte);
                                                   // Not awaited here, unlike in RoutineResultHandler,
                                                   // so the OK callback ends before the modal push
                                                   // completes.
                                                   Navigation.PushModalAsync(calculationRoutinePage);

                                              });
                    }
                    else
                    {
                        // errorFromMessage is computed here but never shown. The dialog always
                        // shows the same fixed text, whatever the cause.
                        var errorFromMessage = message?.Error ?? "None";
                        Working = false;
                        WorkingStatusText = "Routine Interrupted";
                        // The busy state and status text are updated before the dialog is built,
                        // so the page no longer shows the test as running while the dialog is
                        // open.
                        XF.Material.Forms.UI.Dialogs.AlertDialog.Build()
                                              .SetOkayText("OK")
                                              .SetCancelable(false)
                                              .SetContent("The fan is faulty and shall be replaced")
                                              .AndCallbackOkay(async (arg1, arg2) =>
                                              {                 
                                                  // Clears the shared result data before leaving, so
                                                  // the next test does not display stale results.
                                                  xmlresult.ResultData = null;
                                                  for (int j = 1; j < 3; j++)
                                                  {
                                                      // Same unwinding as the status dialogs: two pages
                                                      // beneath this one are removed, then this page is
                                                      // popped.
                                                      Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                                  }
                                                  Navigation.PopAsync();

                                              });
                    }

                    // Runs after the success and interruption branches but not after the 127, 126
                    // and 19 returns, which leave Stop enabled. On the success path Stop is
                    // disabled a second time, with no further effect.
                    UpdateObdButtonContent();
                };

                // Start is called only after all three handlers are assigned, so each handler is
                // in place when the routine begins.
                routineExecutor.Start();
            });
        }


        /// <summary>
        /// The routine has ended, so its Stop button no longer applies.
        /// </summary>
        private void UpdateObdButtonContent()
        {
            // Marshalled to the main thread because it is called from executor handlers, which may
            // run off the UI thread.
            Device.BeginInvokeOnMainThread(() => btnStop.IsEnabled = false);
        }

        /// <summary>
        /// Records the nine status slots of the result in StatusLines, one line each.
        /// </summary>
        private void BinaryCheck(params int[] statusSlots)
        {
            // Labels count from 5 because BinaryCheck receives slots 5 to 13 in order. With nine
            // arguments the lines read Slot 5 through Slot 13, for example "Slot 9 = 32".
            for (int i = 0; i < statusSlots.Length; i++)
            {
                StatusLines.Add("Slot " + (i + 5) + " = " + statusSlots[i]);
            }
        }

        public void AddData(CompressionTestModel data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var newEntries = data.RoutineOutput;
            });
        }

        /// <summary>
        /// Maps a status code to a title [0] and advice [1]. Codes that are not listed, and are not
        /// negative, leave both entries null. Codes 126 and 127 are intercepted before this method
        /// is called.
        /// </summary>
        public async Task<string[]> AddPreCondition(int st, int s, int p)
        {
            // Both entries start null, and only a matching branch fills them.
            string[] output = new string[2];

            // Codes are matched one by one, not by range. Gaps such as 2 to 7, 20, 22, 23, 27 to
            // 36, 53 to 125 and anything above 126 match nothing and return two nulls.
            if (st == 0)
            {
                output[0] = "Success";
                output[1] = "Test Completed successfully";

            }
            else if (st == 1)
            {
                output[0] = "Failed";
                output[1] = "Test Stopped";
            }
            else if (st == 8)
            {
                output[0] = "Failed, Vehicle moving";
                // The code is shown in hex, so 8 shows as "0x8" and 26 as "0x1A".
                output[1] = "0x" + st.ToString("X") + "\nStop the vehicle";
            }
            else if (st == 9)
            {
                output[0] = "Failed, Engine not running";
                output[1] = "0x" + st.ToString("X") + "\nStart the engine";
            }
            else if (st == 10)
            {
                // Codes 0, 1, 10 and 48 to 52 give advice without the hexadecimal code prefix.
                output[0] = "Failed";
                output[1] = "Stop the engine";
            }
            else if (st == 11)
            {
                output[0] = "Failed, Engine speed too low";
                output[1] = "0x" + st.ToString("X") + "\n1.Check battery condition\n2.Perform a failure search for idling problems";
            }
            else if (st == 12)
            {
                output[0] = "Failed, Engine speed too high";
                output[1] = "0x" + st.ToString("X") + "\n1.If possible, decrease engine idle speed with cruise controller\n2.Contact Contoso concerning a faulty software";
            }
            else if (st == 13)
            {
                output[0] = "Failed, Engine not warm enough";
                output[1] = "0x" + st.ToString("X") + "\nAwait coolant temperature increase";
            }
            else if (st == 14)
            {
                output[0] = "Failed, Accelerator Pedal Demand Applied";
                output[1] = "0x" + st.ToString("X") + "\nRelease accelerator pedal";
            }
            else if (st == 15)
            {
                output[0] = "Failed, Park brake not applied";
                output[1] = "0x" + st.ToString("X") + "\nApply park brake";
            }
            else if (st == 16)
            {
                output[0] = "Failed, Battery voltage below threshold";
                output[1] = "0x" + st.ToString("X") + "\n1.Charge battery\n2.Check battery condition";
            }
            else if (st == 17)
            {
                output[0] = "Failed, PTO or Air Tank Management active";
                output[1] = "0x" + st.ToString("X") + "\n1.Turn off PTO\n2.Await completion of air tank refilling";
            }
            else if (st == 18)
            {
                output[0] = "Failed, Transmission not in neutral position";
                output[1] = "0x" + st.ToString("X") + "\n1.Apply neutral gear\n2.Fault search transmission system";
            }
            else if (st == 19)
            {
                output[0] = "Failed, Key Off";
                output[1] = "0x" + st.ToString("X") + "\nTurn the key to ON position";
            }
            else if (st == 21)
            {
                output[0] = "Failed, Test not supported";
                output[1] = "0x" + st.ToString("X") + "\nSelect another option";
            }
            else if (st == 24)
            {
                output[0] = "Failed, Battery voltage above threshold";
                output[1] = "0x" + st.ToString("X") + "\nCheck battery";
            }
            else if (st == 25)
            {
                output[0] = "Failed, Battery voltage signal quality not reliable";
                output[1] = "0x" + st.ToString("X") + "\nFailure search battery voltage signal";
            }
            else if (st == 26)
            {
                output[0] = "Failed, Other related test ongoing";
                output[1] = "0x" + st.ToString("X") + "\n1.Await completion or stop related ongoing asynchronous routine control\nXXXX - Injector Cut Out\n2.Stop requesting output of related component due to active I/O-control or synchronous routine control request.";
            }
            else if (st == 37)
            {
                output[0] = "Failed, Active fan actuator fault codes";
                output[1] = "0x" + st.ToString("X") + "\nFault trace hardware and look for error codes in the ECM";
            }
            else if (st == 38)
            {
                output[0] = "Failed, Active fan speed sensor fault codes";
                output[1] = "0x" + st.ToString("X") + "\nFault trace hardware and look for error codes in the ECM";
            }
            else if (st == 39)
            {
                output[0] = "Failed, Engine too warm";
                output[1] = "0x" + st.ToString("X") + "\nAwait coolant temperature decrease";
            }
            else if (st == 40)
            {
                output[0] = "Failed, Fan speed too high";
                output[1] = "0x" + st.ToString("X") + "\n1.Set low default idle speed\n2.If possible turn off other engine speed demanders";
            }
            else if (st == 41)
            {
                output[0] = "Failed, Engine speed diverge from target speed";
                output[1] = "0x" + st.ToString("X") + "\n1.Set low default idle speed\n2.If possible turn off other engine speed demanders";
            }
            else if (st == 42)
            {
                output[0] = "Failed, Initial fan speed too high (Check electrical circuit)";
                output[1] = "0x" + st.ToString("X") + "\nMake sure engine is warm and restart test\nIf possible turn off other engine speed demanders";
            }
            else if (st == 43)
            {
                output[0] = "Failed, Too low ambient temperature";
                output[1] = "0x" + st.ToString("X") + "\nStart test where warmer conditions or await warmer conditions";
            }
            else if (st == 44)
            {
                output[0] = "Failed";
                output[1] = "0x" + st.ToString("X") + "\nCheck for SCR temperature sensor faults. \n Check for AHI DTCs(Diagnostic trouble codes \n Check for EPG DTCs \n Check for EGR DTCs \n Check for VGT DTC \n Check for ITV DTCs";
            }
            else if (st == 45 )
            {
                output[0] = "Failed";
                output[1] = "0x" + st.ToString("X") + " Restart the test.";
            }
            else if (st == 46)
            {
                output[0] = "Failed";
                output[1] = "0x" + st.ToString("X") + " Replace Inlet NOx sensor";
            }
            else if (st == 47)
            {
                output[0] = "Failed";
                output[1] = "0x" + st.ToString("X") + " Replace outlet NOx sensor.";
            }
            else if (st == 126)
            {
                // This branch follows the 47 branch but comes before 48..52. The order does not
                // matter, because each code matches only one branch.
                output[0] = "Failed, Test was completed OK but errors were detected";
                // 126 is shown as 0x7E.
                output[1] = "0x" + st.ToString("X") + "\nThe fan is faulty and shall be replaced";
            }
            else if (st == 48)
            {
                output[0] = "Failed";
                output[1] = "Restart the test";
            }
            else if (st == 49)
            {
                output[0] = "Failed";
                output[1] = "Restart the test";
            }
            else if (st == 50)
            {
                output[0] = "Failed";
                output[1] = "Test Stopped";
            }
            else if (st == 51)
            {
                output[0] = "Failed";
                output[1] = "Test Stopped";
            }
            else if (st == 52)
            {
                output[0] = "Failed";
                output[1] = "Test Stopped";
            }



            else if (st < 0)
            {
                // Checked last. Every earlier branch matches a non-negative code, so any negative
                // input reaches this branch.
                output[0] = "Failed";
                output[1] = "Preconditions not fullfilled";
            }
            return output;
        }

        /// <summary>
        /// Returning true keeps the page. Back only requests Stop, and leaving happens through the
        /// finish handler's dialogs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // With no executor yet, the back press does nothing except keep the page.
            routineExecutor?.Stop();
            return true;
        }
        /// <summary>
        /// Removes the page at Count - 2 three times, then pops. For a stack A, B, C, D, E and this
        /// page, E, D and C are removed, and popping lands on B.
        /// </summary>
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Removes three underlying pages before popping, one level deeper than the exit
                // and dialog paths. RemovePage throws if the stack is too shallow, and that error
                // is swallowed.
                for (int j = 1; j < 4; j++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Waits for the alert to be dismissed before unwinding, then takes the same three-page
        /// removal and pop as btnOk_Clicked.
        /// </summary>
        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                for (int j = 1; j < 4; j++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Pops only this page and, unlike the exit and hardware back paths, does not call Stop on
        /// the executor.
        /// </summary>
        void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// For a stack A, B, C and this page, C and then B are removed, and popping returns to A.
        /// </summary>
        async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();

            // Stop runs first so callbacks do not push a result page after navigation. The stack
            // must hold at least three pages below this one for Count - 2 to stay valid.
            for (int j = 1; j < 3; j++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
