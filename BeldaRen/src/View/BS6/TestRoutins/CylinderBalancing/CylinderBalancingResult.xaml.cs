/*
 * Runs two diagnostic routines on one vehicle node and shows per-cylinder balance results as
 * signed bar graphs. Construction starts the balancing routine at once: InitializeRoutine builds
 * the routine description, reads the node, and hands off to StartRotine. StartRotine then runs the
 * routine on a background task that polls until it ends or a stop flag is seen.
 * ResetInitializeRoutine and ResetStartRotine follow the same path for the reset routine. The
 * fields routine, node, routineExecutor and IsStop are shared by both paths, so the routine
 * description must be stored before its start method reads it. AddData turns a comma-separated
 * text result into bar heights, labels and colours for six cylinders.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CylinderBalancing
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CylinderBalancingResult : BasePage
    {
        /// <summary>
        /// The routine description that both start paths read; each initialise method overwrites
        /// it, so it always holds whichever routine was set up last.
        /// </summary>
        private Models.Routine routine;
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// The node read from the vehicle for the current routine; ExecuteRoutine is called on it,
        /// and it is replaced on every initialise call.
        /// </summary>
        private Node node;
        /// <summary>
        /// Assigned inside the background task once ExecuteRoutine returns, so it stays null if
        /// that call throws; the catch blocks check for null before calling Stop.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        /// <summary>
        /// Polled by both monitoring loops; when it is false, the loop stops the running routine.
        /// </summary>
        bool TimerReturn = true;
        bool BackValue = false;
        /// <summary>
        /// Recreated at the start of each balancing run and filled from the executor's metadata
        /// events on the main thread.
        /// </summary>
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Stop request read by both polling loops. A loop sets it to true once it has stopped, and
        /// it stays latched until ResetStartRotine clears it.
        /// </summary>
        bool IsStop;
        Stopwatch stopwatch;

        CylinderBalancingResultVM viewModel;

        public CylinderBalancingResult(IActivityScheduler activityScheduler,
            IServiceFactory serviceFactory,
            Torronix.Apis.Domain.Products.Product vdaProduct,
            Torronix.Apis.Domain.Products.Product physicalProduct,
            Torronix.Apis.Security.Users.User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            stopwatch = new Stopwatch();

            // Fired without awaiting, so the constructor returns before the node read finishes;
            // all failures are handled inside InitializeRoutine.
            InitializeRoutine();
        }

        public async void InitializeRoutine()
        {
            // A failed node read, or any other failure here, clears the busy indicator and is
            // shown, as on the other routine pages.
            try
            {
                // The busy state is raised before the node read, so the indicator covers both the
                // read and the routine run. It is cleared by StartRotine's finally block or by the
                // catch below.
                Working = true;
                WorkingStatusText = "Test in progress....";
                // Balancing routine: the input is a bitfield with one "Options" segment built from
                // BitSegment(1). The monitored parameters are keyed by the same node id the
                // routine runs on.
                routine = new Models.Routine
                {
                    Code = "R1AGG",
                    Caption = "Options",
                    InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                        {
                            { "Options", new BitSegment(1) }
                        }),
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                        {
                            {
                                new NodeNameId("1", "1", "0"),
                                new List<string>
                                {
                              "P1E1L",
                              "P1H8L",
                                }
                            }
                        }
                };

                // ReadNodeFromVehicle can return null; the throw below turns that into the same
                // alert path as any other failure.
                node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                if (node == null)
                    throw new Exception("Node " + routine.NodeId.Id + " could not be read from the vehicle.");
                // Not awaited; StartRotine catches its own exceptions, so this catch only sees
                // failures that happen before the hand-off.
                StartRotine();
            }
            catch (Exception ex)
            {
                Working = false;
                Log.Error(ex.ToString());
                await DisplayAlert("error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Builds the monitoring request, runs the routine and waits for it to end, then shows any
        /// failure as an alert. Working is cleared in every case.
        /// </summary>
        public async void StartRotine()
        {
            try
            {
                // One dictionary entry is added per monitored node, and the interval value is
                // passed through unchanged to the scheduler.
                var parameterMonitoring = new ParameterMonitoringOperation()
                {
                    MonitoringInterval = 10,
                    ParameterCodes = new Dictionary<Node, List<string>>()
                };

                // The keys are Node objects taken from physicalProduct, matched by Id, not the
                // node read from the vehicle. First throws InvalidOperationException when no node
                // matches, and the general catch below reports it.
                foreach (var item in routine.ParameterToMonitor)
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);

                // Awaiting the background task means the finally block runs only after the polling
                // loop has exited.
                await this.StartRoutineWithMonitoring(parameterMonitoring);
            }
            catch (ParallelExecutionException ex)
            {
                // Stops a routine that may still be running when the parallel execution failed
                // after the executor was created.
                if (routineExecutor != null)
                    routineExecutor.Stop();

                Log.Error(ex.ToString());

                // Shows the root cause of each inner failure, joined with " : ". For example, two
                // failures with messages A and B are shown as "A : B".
                this.DisplayAlert("Routine execution error", String.Join(" : ", ex.Exceptions.Select(exception => exception.GetRootException().Message)), "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());

                this.DisplayAlert("Routine execution error", ex.Message, "OK");
            }
            finally
            {
                // Runs after success, a stop or a failure, so the busy indicator never stays on
                // once this method returns.
                Working = false;
            }
        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // Task.Run keeps the blocking polling loop off the UI thread; any UI work inside is
            // marshalled with BeginInvokeOnMainThread.
            return Task.Run(() =>
            {
                // The executor is stored in the field so that the catch blocks in StartRotine can
                // stop it.
                this.routineExecutor = this.activityScheduler.ExecuteRoutine(
                    this.node,
                    this.routine.Code,
                    this.routine.InputValue,
                    parameterMonitoring);
                // The list is replaced before the handler is attached, so each run's entries start
                // from empty.
                Parameters = new List<string>();
                // Metadata arrives off the UI thread. The list update and DisplayParameters are
                // marshalled to the main thread, so both run there in arrival order.
                this.routineExecutor.MetadataAvailable += (sender, value) => Device.BeginInvokeOnMainThread(() =>
                {
                    Parameters.Add($"{value.Code} - {ViewModels.ParameterItem.ValueToString(value.Value)}");
                    DisplayParameters();
                });

                // The loop spins without delay, checking the stop flags first and then whether the
                // executor still reports running.
                bool isCompleted = false;
                DateTime startTime = DateTime.Now;

                while (!isCompleted)
                {
                    // A stop request wins over completion. The routine is stopped, IsStop is
                    // latched, an alert is queued on the main thread, and the task ends without
                    // reaching the Working reset below.
                    if (!this.TimerReturn || IsStop)
                    {
                        this.routineExecutor.Stop();
                        IsStop = true;
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Alert", "Routine execution stopped due to ECM", "OK"));
                        return;
                    }

                    // The loop ends as soon as IsRunning is false.
                    isCompleted = !this.routineExecutor.IsRunning;
                }

                // Set from the background thread on normal completion; the awaiting caller's
                // finally block sets it again on the UI side.
                Working = false;
            });
        }

        /// <summary>
        /// Sets up and starts the reset routine. It overwrites the shared routine and node fields,
        /// so a balancing run started afterwards would read this description.
        /// </summary>
        public async void ResetInitializeRoutine()
        {
            routine = new Models.Routine
            {
                Code = "R1AGH",
                Caption = "Options",
                InputValue = null,
                NodeId = new NodeNameId("1", "1", "0"),
                ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        {
                            new NodeNameId("1", "1", "0"),
                            new List<string>
                            {
                          "P1H8L"
                            }
                        }
                    }
            };
            // ReadNodeFromVehicle returns null when the read fails; that is shown instead of
            // running the reset on no node.
            node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
            // ReadNodeFromVehicle can return null; that case is shown as an alert, and no reset is
            // started.
            if (node == null)
            {
                await DisplayAlert("error", "Node " + routine.NodeId.Id + " could not be read from the vehicle.", "OK");
                return;
            }
            // Not awaited; ResetStartRotine reports its own failures.
            ResetStartRotine();
        }

        /// <summary>
        /// Same flow as StartRotine, but for the reset routine. It also stops the executor on any
        /// failure and clears the stop latch after the run.
        /// </summary>
        public async void ResetStartRotine()
        {
            try
            {
                var parameterMonitoring = new ParameterMonitoringOperation()
                {
                    MonitoringInterval = 10,
                    ParameterCodes = new Dictionary<Node, List<string>>()
                };

                foreach (var item in routine.ParameterToMonitor)
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);

                // Completes once the reset routine has ended or has been stopped.
                await this.ResetStartRoutineWithMonitoring(parameterMonitoring);

                // Clears the latch set by a stopped polling loop; while IsStop is true, any later
                // loop would stop its routine on its first check. This clear happens only here,
                // not after a balancing run.
                if (IsStop == true)
                {
                    IsStop = false;
                }
            }
            catch (ParallelExecutionException ex)
            {
                if (routineExecutor != null)
                    routineExecutor.Stop();

                Log.Error(ex.ToString());

                await this.DisplayAlert("Routine execution error", String.Join(" : ", ex.Exceptions.Select(exception => exception.GetRootException().Message)), "OK");
            }
            catch (Exception ex)
            {
                // Unlike StartRotine, a general failure here also stops a routine that may still
                // be running.
                if (routineExecutor != null)
                    routineExecutor.Stop();

                Log.Error(ex.ToString());

                await this.DisplayAlert("Routine execution error", ex.Message, "OK");
            }
            finally
            {
                // Clears the busy indicator after success, a stop or a failure.
                Working = false;
            }
        }

        /// <summary>
        /// Mirrors StartRoutineWithMonitoring, but passes no input value and attaches no metadata
        /// handler, so Parameters keeps the entries from the previous balancing run.
        /// </summary>
        private Task ResetStartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                // The executor is stored for the stop calls in the catch blocks of
                // ResetStartRotine.
                this.routineExecutor = this.activityScheduler.ExecuteRoutine(
                    this.node,
                    this.routine.Code,
                    null,
                    parameterMonitoring);

                bool isCompleted = false;
                DateTime startTime = DateTime.Now;

                // This is the same unthrottled polling loop and stop check as in the balancing
                // run.
                while (!isCompleted)
                {
                    if (!this.TimerReturn || IsStop)
                    {
                        this.routineExecutor.Stop();
                        IsStop = true;
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Alert", "Routine execution stopped due to ECM", "OK"));
                        return;
                    }

                    isCompleted = !this.routineExecutor.IsRunning;
                }

                // Reached only when the routine finished without a stop request.
                Working = false;
            });
        }

        /// <summary>
        /// Parses a result string, drops its first 8 characters, and reads comma-separated
        /// "name:value" entries. Each Injector1 to Injector6 value becomes a bar whose height is
        /// twice the magnitude, a signed percentage label, and a colour. It sets view properties
        /// directly, so callers must already be on the UI thread.
        /// </summary>
        public void AddData(string item)
        {            
            try
            {
                // The first result received ends the busy state.
                if (Working)
                {
                    Working = false;
                }

                var response = JsonConvert.SerializeObject(item);

                // Throws ArgumentOutOfRangeException when the string is shorter than 8 characters;
                // the catch below shows it as an alert.
                item = item.Remove(0, 8);

                // Entries are handled in order, so widgets updated by earlier entries keep their
                // changes if a later entry fails to parse.
                foreach (var text in item.Split(','))
                {
                    // d[0] is the entry name and d[1] its value. An entry without a colon throws
                    // IndexOutOfRangeException when d[1] is read.
                    var d = text.Split(':');

                    // Names are matched with Contains, and the else-if chain takes the first
                    // injector that matches. Entries naming none of the six injectors are ignored.
                    if (d[0].Contains("Injector1"))
                    {
                        // A negative value shows the "M" bar and hides the "P" bar; a zero or
                        // positive value does the opposite.
                        if (Convert.ToInt32(d[1]) < 0)
                        {
                            GrdCylinderOneP.IsVisible = false;
                            GrdCylinderOneM.IsVisible = true;
                            // Removing the first character strips the minus sign, so the height
                            // comes from the magnitude. For example, "-15" gives height 30 and the
                            // label "-15 %".
                            GrdCylinderOneM.HeightRequest = (Convert.ToInt32(d[1].Remove(0, 1))) * (2);
                            lblCylinder1M.Text = d[1] + " %";
                            lblCylinder1M.IsVisible = true;

                            // Any negative value is below 80, so the "M" bar always ends up black.
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderOneM.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderOneM.BackgroundColor = Color.Green;
                            }
                        }
                        else
                        {
                            GrdCylinderOneP.IsVisible = true;
                            GrdCylinderOneM.IsVisible = false;

                            // For example, "90" gives height 180, the label "90 %" and, being at
                            // least 80, a green bar; "0" gives height 0 and a black bar.
                            GrdCylinderOneP.HeightRequest = (Convert.ToInt32(d[1])) * (2);
                            lblCylinder1.Text = d[1] + " %";
                            lblCylinder1.IsVisible = true;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderOneP.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderOneP.BackgroundColor = Color.Green;
                            }
                        }
                    }

                    else if (d[0].Contains("Injector2"))
                    {
                        // Cylinder two uses the same layout and thresholds as cylinder one, and it
                        // also hides the label belonging to the opposite sign.
                        if (Convert.ToInt32(d[1]) < 0)
                        {
                            GrdCylinderTwoP.IsVisible = false;
                            GrdCylinderTwoM.IsVisible = true;
                            GrdCylinderTwoM.HeightRequest = (Convert.ToInt32(d[1].Remove(0, 1))) * (2);
                            lblCylinder2M.Text = d[1] + " %";
                            lblCylinder2M.IsVisible = true;
                            lblCylinder2.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderTwoM.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderTwoM.BackgroundColor = Color.Green;
                            }
                        }
                        else
                        {
                            GrdCylinderTwoP.IsVisible = true;
                            GrdCylinderTwoM.IsVisible = false;

                            GrdCylinderTwoP.HeightRequest = (Convert.ToInt32(d[1])) * (2);
                            lblCylinder2.Text = d[1] + " %";
                            lblCylinder2.IsVisible = true;
                            lblCylinder2M.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderTwoP.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderTwoP.BackgroundColor = Color.Green;
                            }
                        }
                    }

                    else if (d[0].Contains("Injector3"))
                    {
                        // Same handling for cylinder three: the sign picks the bar, the height is
                        // twice the magnitude, and the bar is green only at 80 or above.
                        if (Convert.ToInt32(d[1]) < 0)
                        {
                            GrdCylinderThreeP.IsVisible = false;
                            GrdCylinderThreeM.IsVisible = true;
                            GrdCylinderThreeM.HeightRequest = (Convert.ToInt32(d[1].Remove(0, 1))) * (2);
                            lblCylinder3M.Text = d[1] + " %";
                            lblCylinder3M.IsVisible = true;
                            lblCylinder3.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderThreeM.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderThreeM.BackgroundColor = Color.Green;
                            }
                        }
                        else
                        {
                            GrdCylinderThreeP.IsVisible = true;
                            GrdCylinderThreeM.IsVisible = false;

                            GrdCylinderThreeP.HeightRequest = (Convert.ToInt32(d[1])) * (2);
                            lblCylinder3.Text = d[1] + " %";
                            lblCylinder3.IsVisible = true;
                            lblCylinder3M.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderThreeP.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderThreeP.BackgroundColor = Color.Green;
                            }
                        }
                    }

                    else if (d[0].Contains("Injector4"))
                    {
                        // Same handling for cylinder four, using its own pair of bars and labels.
                        if (Convert.ToInt32(d[1]) < 0)
                        {
                            GrdCylinderFourP.IsVisible = false;
                            GrdCylinderFourM.IsVisible = true;
                            GrdCylinderFourM.HeightRequest = (Convert.ToInt32(d[1].Remove(0, 1))) * (2);
                            lblCylinder4M.Text = d[1] + " %";
                            lblCylinder4M.IsVisible = true;
                            lblCylinder4.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderFourM.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderFourM.BackgroundColor = Color.Green;
                            }
                        }
                        else
                        {
                            GrdCylinderFourP.IsVisible = true;
                            GrdCylinderFourM.IsVisible = false;

                            GrdCylinderFourP.HeightRequest = (Convert.ToInt32(d[1])) * (2);
                            lblCylinder4.Text = d[1] + " %";
                            lblCylinder4.IsVisible = true;
                            lblCylinder4M.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderFourP.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderFourP.BackgroundColor = Color.Green;
                            }
                        }
                    }

                    else if (d[0].Contains("Injector5"))
                    {
                        // Same handling for cylinder five.
                        if (Convert.ToInt32(d[1]) < 0)
                        {
                            GrdCylinderFiveP.IsVisible = false;
                            GrdCylinderFiveM.IsVisible = true;
                            GrdCylinderFiveM.HeightRequest = (Convert.ToInt32(d[1].Remove(0, 1))) * (2);
                            lblCylinder5M.Text = d[1] + " %";
                            lblCylinder5M.IsVisible = true;
                            lblCylinder5.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderFiveM.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderFiveM.BackgroundColor = Color.Green;
                            }
                        }
                        else
                        {
                            GrdCylinderFiveP.IsVisible = true;
                            GrdCylinderFiveM.IsVisible = false;

                            GrdCylinderFiveP.HeightRequest = (Convert.ToInt32(d[1])) * (2);
                            lblCylinder5.Text = d[1] + " %";
                            lblCylinder5.IsVisible = true;
                            lblCylinder5M.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderFiveP.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderFiveP.BackgroundColor = Color.Green;
                            }
                        }
                    }

                    else if (d[0].Contains("Injector6"))
                    {
                        // Same handling for cylinder six, the last injector this method
                        // recognises.
                        if (Convert.ToInt32(d[1]) < 0)
                        {
                            GrdCylinderSixP.IsVisible = false;
                            GrdCylinderSixM.IsVisible = true;
                            GrdCylinderSixM.HeightRequest = (Convert.ToInt32(d[1].Remove(0, 1))) * (2);
                            lblCylinder6M.Text = d[1] + " %";
                            lblCylinder6M.IsVisible = true;
                            lblCylinder6.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderSixM.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderSixM.BackgroundColor = Color.Green;
                            }
                        }
                        else
                        {
                            GrdCylinderSixP.IsVisible = true;
                            GrdCylinderSixM.IsVisible = false;

                            GrdCylinderSixP.HeightRequest = (Convert.ToInt32(d[1])) * (2);
                            lblCylinder6.Text = d[1] + " %";
                            lblCylinder6.IsVisible = true;
                            lblCylinder6M.IsVisible = false;
                            if (Convert.ToInt32(d[1]) < 80)
                            {
                                GrdCylinderSixP.BackgroundColor = Color.Black;
                            }
                            else
                            {
                                GrdCylinderSixP.BackgroundColor = Color.Green;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any parse or format failure is shown with its message and stack trace; the alert
                // is not awaited, so AddData returns right away.
                DisplayAlert("Alert", e.Message + " \n\n\n" + e.StackTrace, "OK");
            }
        }
    }
}
