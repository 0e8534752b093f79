/*
 * Runs a urea dosing test for each size the caller selects and shows the result of each run. The
 * constructor walks the list of entries, reveals the matching result grid, builds a routine for
 * Small, Large or Big and calls StartRotine. StartRotine disables the verdict buttons, builds a
 * monitoring request and awaits StartRoutineWithMonitoring, which starts the routine on the
 * activity scheduler from a background task and turns its status and completion callbacks into
 * alerts through AddPreCondition. The routine, routineExecutor and WhichRoutine fields are shared
 * by these steps, and the buttons, the back key and a "StopRoutine" message all stop the executor
 * held in routineExecutor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Microcharts;
using SkiaSharp;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultPage : BasePage
    {
        /// <summary>
        /// The routine StartRotine reads. It starts as the one passed in, and the constructor's
        /// loop overwrites it for each Small, Large or Big entry before starting that entry.
        /// </summary>
        Models.Routine routine;
        /// <summary>
        /// Returned from OnBackButtonPressed, where false lets the platform carry out the normal
        /// back navigation.
        /// </summary>
        private bool BackValue = false;
        /// <summary>
        /// Set by the "StopRoutine" message and cleared again once StartRotine's awaited run
        /// returns.
        /// </summary>
        private bool IsStop = false;
        private readonly IActivityScheduler activityScheduler = null;
        private Node node;
        /// <summary>
        /// Holds the executor of the most recently started run. When several entries start, each
        /// start overwrites it, so Stop calls reach only the latest executor.
        /// </summary>
        IRoutineExecutor routineExecutor;
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Name of the list entry being run. The status callback passes it to AddPreCondition as
        /// the event type.
        /// </summary>
        private string WhichRoutine = string.Empty;
        public List<string> routineList = new List<string>();
        public List<string> CurrentPressureValueList = new List<string>();

        /// <summary>
        /// Inside this constructor, the name routine refers to the List&lt;string&gt; parameter,
        /// not the field. The field is reached through this.routine. MinSmall through MaxBig are
        /// accepted, but the Large and Big limits shown come from fixed strings.
        /// </summary>
        public ResultPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, Models.Routine _routine, Node _node, Torronix.Apis.Security.Users.User user, List<string> routine, string MinSmall, string MaxSmall,
                                string MinLarge, string MaxLarge, string MinBig, string MaxBig, string Precodition, string title)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
            {
              
                try
                {
                    InitializeComponent();
                    this.routine = _routine;
                    this.activityScheduler = activityScheduler;
                    node = _node;
                    txtTitle.Text = title;
                    // A non-empty Precodition hides the result grid, shows the message label and
                    // starts no routine.
                    if (!string.IsNullOrEmpty(Precodition))
                    {
                        grdMain.IsVisible = false;
                        lblMessage.IsVisible = true;
                    }
                    else
                    {
                        if (routine != null)
                        {
                            // Each matching entry calls StartRotine without awaiting it, so the
                            // entries start one after another without waiting for earlier runs to
                            // end. The await inside StartRotine comes only after the routine and
                            // its parameters have been read, so overwriting this.routine on the
                            // next pass leaves the earlier run unaffected.
                            foreach (var item in routine)
                            {
                                if (item == "Small")
                                {
                                    grdSmallTest.IsVisible = true;
                                    // The Small, Large and Big routines differ only in the
                                    // UreaDosing bit segment value: 0, 1 or 2. They share the same
                                    // code, node and monitored parameters.
                                    Models.Routine smallRoutine = new Models.Routine
                                    {
                                        Code = "R1AG0",
                                        Caption = "Urea Dosing",
                                        InputValue = new BitfieldValue(new Dictionary<string, BitSegment>()
                        {
                            {"UreaDosing", new BitSegment(0)}
                        }),
                                        NodeId = new NodeNameId("2", "1", "0"),
                                        ParameterToMonitor = new Dictionary<NodeId, List<string>> { { new NodeNameId("2", "1", "0"), new List<string> { "P1FLN", "P1H7D" } } }
                                    };
                                    // Small sets no minimum or maximum text and leaves txtNote as
                                    // it is, unlike Large and Big.
                                    this.routine = smallRoutine;
                                    WhichRoutine = item;
                                    StartRotine();
                                }
                                else if (item == "Large")
                                {
                                    txtNote.IsVisible = true;
                                    grdLargeTest.IsVisible = true;
                                    Models.Routine largeRoutine = new Models.Routine
                                    {
                                        Code = "R1AG0",
                                        Caption = "Urea Dosing",
                                        InputValue = new BitfieldValue(new Dictionary<string, BitSegment>()
                        {
                            {"UreaDosing", new BitSegment(1)}
                        }),
                                        NodeId = new NodeNameId("2", "1", "0"),
                                        ParameterToMonitor = new Dictionary<NodeId, List<string>> { { new NodeNameId("2", "1", "0"), new List<string> { "P1FLN", "P1H7D" } } }
                                    };
                                    this.routine = largeRoutine;
                                    txtMinLarge.Text = "Min. Value : 49 ml";
                                    txtMaxLarge.Text = "Max. Value : 60 ml";
                                    WhichRoutine = item;
                                    StartRotine();
                                }
                                else if (item == "Big")
                                {
                                    txtNote.IsVisible = true;
                                    grdBigTest.IsVisible = true;
                                    Models.Routine bigRoutine = new Models.Routine
                                    {
                                        Code = "R1AG0",
                                        Caption = "Urea Dosing",
                                        InputValue = new BitfieldValue(new Dictionary<string, BitSegment>()
                        {
                            {"UreaDosing", new BitSegment(2)}
                        }),
                                        NodeId = new NodeNameId("2", "1", "0"),
                                        ParameterToMonitor = new Dictionary<NodeId, List<string>> { { new NodeNameId("2", "1", "0"), new List<string> { "P1FLN", "P1H7D" } } }
                                    };
                                    this.routine = bigRoutine;
                                    txtMinBig.Text = "Min. Value : 198 ml";
                                    txtMaxBig.Text = "Max. Value : 242 ml";
                                    WhichRoutine = item;
                                    StartRotine();
                                }
                                else if(item == "SCR")
                                {
                                    txtNote.IsVisible = false;
                                    grdSCR.IsVisible = true;
                                    WhichRoutine = item;
                                    StartRotine();
                                }
                            }
                        }
                        else
                        {
                            // A null entry list is treated like a failed precondition: the grid is
                            // hidden and the message is shown.
                            grdMain.IsVisible = false;
                            lblMessage.IsVisible = true;
                        }
                    }



                    // MessagingCenter delivers "StopRoutine" messages sent by App to this page.
                    // The handler stops the current executor and re-enables both verdict buttons
                    // so the user can still choose OK or Not OK.
                    MessagingCenter.Subscribe<App>(this, "StopRoutine", sender =>
                    {
                        IsStop = true;
                        routineExecutor?.Stop();
                        btnNotOk.IsEnabled = true;
                        btnOk.IsEnabled = true;
                        Working = false;
                    });
                }
                catch (Exception)
                {

                }
        }

        /// <summary>
        /// The OK verdict stops any running routine and returns to the previous page.
        /// </summary>
        private void btnOk_Clicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();

            Navigation.PopAsync();
        }

        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            // The alert is awaited, so the routine keeps running and the page stays until the user
            // dismisses it.
            await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");

            routineExecutor?.Stop();
            Navigation.PopAsync();
        }

        #region All_Method

        /// <summary>
        /// Buttons are disabled here and are re-enabled by the catch blocks, the "StopRoutine"
        /// handler or txtBig_TextChanged. A normal completion leaves them disabled.
        /// </summary>
        public async void StartRotine()
        {
            try
            {
                btnNotOk.IsEnabled = false;
                btnOk.IsEnabled = false;
                Working = true;
                WorkingStatusText = "Test in progress....";
                // Builds one monitoring request for every entry in routine.ParameterToMonitor. The
                // 10 is passed through to the scheduler unchanged.
                var parameterMonitoring = new ParameterMonitoringOperation
                {
                    MonitoringInterval = 10,
                    ParameterCodes = new Dictionary<Node, List<string>>()
                };

                foreach (var item in routine.ParameterToMonitor)
                {
                    // Each monitored node id is matched to the physical product's node by
                    // NodeId.Id. First throws when no node matches, and Add throws when two
                    // entries resolve to the same node. Both cases end in the general catch and
                    // its alert.
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // Completes only when the background task's polling loop sees the executor stop
                // running.
                await StartRoutineWithMonitoring(parameterMonitoring);

                Working = false;

                if (IsStop == true)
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
                // The alert joins the root messages of all inner exceptions with " : ". For
                // example, inner failures "Timeout" and "No response" show "Timeout : No
                // response".
                await DisplayAlert("Routine execution error", string.Join(" : ", ex.Exceptions.Select(exception => exception.GetRootException().Message)), "OK");
                return;
            }
            catch (Exception ex)
            {
                Working = false;
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
                routineExecutor?.Stop();
                Log.Error(ex.ToString());
                await DisplayAlert("Routine execution error", ex.Message, "OK");
                return;
            }
            finally
            {
                // Runs after both the normal path and the catch blocks, including their early
                // returns, so Working ends false in every case.
                Working = false;
            }
        }
        #endregion

        protected override bool OnBackButtonPressed()
        {
            // The executor is stopped before leaving unless BackValue is true.
            if (BackValue != true)
            {
                routineExecutor?.Stop();
            }
            return BackValue;
        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // The run keeps its own routine and executor: the constructor's loop replaces the
            // routine field for its next entry before this worker starts.
            var routine = this.routine;
            IRoutineExecutor routineExecutor = null;
            return Task.Run(() =>
            {
                // Tracks the callback sequence of this single run. It starts empty, the status
                // callback sets it to "OnCompleteCommand" for code 0 or "Subscriber" otherwise,
                // and the completion callback turns "OnCompleteCommand" into "OnComplete".
                string OnCompleteOrSubscriber = "";
                // The local routineExecutor is the one the status callback unsubscribes. The field
                // copy is the one the buttons and messages stop, and a later run can overwrite it.
                routineExecutor = this.routineExecutor = activityScheduler.StartRoutine(routine, new List<ParameterMonitoringOperation> { parameterMonitoring }, routine?.OnCompleteCommand, routine?.OnCondition, complete =>
                {
                    foreach (var item in complete.Outputs)
                    {
                        TrimOld(item.Value.Name, item.Value.ResponseCode);
                    }
                    // The success alert appears only when a status with code 0 came first.
                    // Example: status 0 sets the marker to "OnCompleteCommand", then completion
                    // calls AddPreCondition(0, 0, 0, "OnComplete"), which shows "Test Completed
                    // successfully.". If completion arrives first, or the status code was 8,
                    // nothing is shown here.
                    if (OnCompleteOrSubscriber == "OnCompleteCommand")
                    {
                        eventSType = eventSubType.OnComplete;
                        OnCompleteOrSubscriber = "OnComplete";
                        Device.BeginInvokeOnMainThread(() =>
                        {

                            AddPreCondition(0, 0, 0, "OnComplete");

                        });
                    }

                }, status =>
                {
                    foreach (var item in status.Outputs)
                    {
                        TrimOld(item.Value.Name, item.Value.ResponseCode);
                    }

                    // Here the event type is the list entry name, such as "Large", never
                    // "OnComplete", so a status of 0 raises no alert from this call. Codes 1 and
                    // the listed start-condition codes do.
                    AddPreCondition(status.ResponseCode, status.Input, status.Output, WhichRoutine);
                    // After the first status report the executor unsubscribes itself, so later
                    // status reports are not expected to reach this callback.
                    routineExecutor.Unsubscribe(routineExecutor);
                    if (status.ResponseCode == 0)
                    {
                        eventSType = eventSubType.BaseSetValue;
                        OnCompleteOrSubscriber = "OnCompleteCommand";
                    }
                    else
                        OnCompleteOrSubscriber = "Subscriber";
                }, monitor =>
                {

                    // Each monitor sample's code and value are passed to TrimOld as they arrive.
                    TrimOld(monitor.Code, monitor.Value);

                });

                // Polls without pausing until the executor reports it is no longer running. This
                // occupies the worker thread and keeps the returned task incomplete for the whole
                // run.
                while (routineExecutor.IsRunning == true)
                {

                }
                // Logged when the polling loop ends, using the routine captured at the start of
                // this method.
                Log.Debug("Routine Color ---- : " + routine.Code + "  ----  Has completed Yellow.");
            });
        }
        /// <summary>
        /// Maps the control unit's status code to a message. 0 with type "OnComplete" means
        /// success and 1 means stopped; both only inform. The listed start-condition codes (8, 10,
        /// 14–16, 19, 21–26, 37, 39–44, 46) show the reason, stop the executor and clear Working.
        /// Any other code, including 0 with any other type, shows nothing. The parameters state and
        /// progress are not read.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {
            // Marshalled to the main thread because callers include scheduler callbacks running
            // off the UI thread, and the alerts and the Working state belong to the page.
            Device.BeginInvokeOnMainThread(() =>
            {
                // DisplayAlert is not awaited in any branch, so each branch returns at once and
                // the stop happens while the alert is still showing.
                if (status == 0 && eventType == "OnComplete")
                {
                    DisplayAlert("Alert", "Test Completed successfully.", "Ok");
                    return;
                }
                else if (status == 1)
                {
                    DisplayAlert("Alert", "Test Stopped.", "Ok");
                    return;
                }
                if (status == 8)
                {
                    DisplayAlert("Error", "Vehicle moving", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 10)
                {
                    DisplayAlert("Error", "Stop the engine", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 15)
                {
                    DisplayAlert("Error", "Parking Break in off condition", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 16)
                {
                    DisplayAlert("Error", "Battery voltage below threshold", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 19)
                {
                    DisplayAlert("Error", "Key off", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 21)
                {
                    DisplayAlert("Error", "Test not supported", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 22)
                {
                    DisplayAlert("Error", "Reserved", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 23)
                {
                    DisplayAlert("Error", "Reserved", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 24)
                {
                    DisplayAlert("Error", "Battery voltage above threshold", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 25)
                {
                    DisplayAlert("Error", "Battery voltage single quality not reliable", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 26)
                {
                    DisplayAlert("Error", "Other related test ongoing", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 37)
                {
                    DisplayAlert("Error", "Urea system fault codes active", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 39)
                {
                    DisplayAlert("Error", "Urea level too low", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 40)
                {
                    DisplayAlert("Error", "Urea tank temperature too high", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 41)
                {
                    DisplayAlert("Error", "Urea tank temperature too low", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 42)
                {
                    DisplayAlert("Error", "Urea pump temperature too high", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 43)
                {
                    DisplayAlert("Error", "Urea pump temperature too low", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 44)
                {
                    DisplayAlert("Error", "Ambient air temperature too low", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                else if (status == 46)
                {
                    DisplayAlert("Error", "Risk of urea poisoning in the selective catalyst", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                    return;
                }
                // Code 14 is checked after the chain, and it is the last step, so it needs no
                // return.
                if (status == 14)
                {
                    DisplayAlert("Error", "Release the accelerator pedal", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                }
            });
        }

        /// <summary>
        /// Both verdict buttons follow the entry this handler is attached to. Null or empty text
        /// disables them, and any text enables them, even while a routine is still running.
        /// </summary>
        private void txtBig_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                btnNotOk.IsEnabled = false;
                btnOk.IsEnabled = false;
            }
            else
            {
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;

            }
        }
        /// <summary>
        /// Stops the executor, removes the five pages below this one and then pops, so five pages
        /// must exist under it or the index becomes invalid.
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
            // Index Count - 2 is always the page directly under this one, so the loop removes four
            // pages beneath it. Example: with seven pages and this page at index 6, pages 5, 4, 3
            // and 2 are removed, leaving indexes 0, 1 and this page, and the pop lands on page 1.
            // With fewer than five pages on the stack, the index becomes invalid.
            for (int i = 1; i < 5; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
