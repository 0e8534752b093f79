/*
 * Drives the service-trip reset screen: it splits the loaded parameters into three collapsible
 * groups, and on confirmation runs a reset routine on the vehicle while monitoring fifteen
 * parameters. btnReset_Clicked first awaits ReadNodeFromVehicle to find the target node, then
 * awaits StartRoutineWithMonitoring, which blocks a background thread until the routine completes
 * or fails. Routine status updates are sent to AddPreCondition, which shows the matching alert on
 * the main thread and may stop the executor or close the page. The shared fields routine, node and
 * routineExecutor are set in that order, so the routine must be built and the node read before the
 * executor starts.
 */
using BeldaRen.Controls;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Models;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.View.TestRoutins.UreaSprayTest;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.ServiceTrip
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using RootObject = BeldaRen.View.TestRoutins.UreaSprayTest.RootObject;
    public partial class ServiceTripPage : BasePage
    {
        #region Group Parameter
        /// <summary>
        /// Groups AllParameterList by GroupName and binds only the three known groups to their list
        /// views; any other group name is ignored, and a missing group leaves its list and height
        /// unchanged. Each row is given 56 units of height, so a group of 3 parameters stores 168.
        /// The list's own HeightRequest is set to 0, while the stored height is applied to the
        /// group's grid by the matching tap handler.
        /// </summary>
        public void FinalGroupedParameterList()
        {
            foreach (var item in AllParameterList.GroupBy(u => u.GroupName).Select(grp => new { GroupID = grp.Key, ParameterList = grp.ToList() }).ToList())
            {
                if (item.GroupID == "TimeParameter")
                {

                    TimeList = new List<ParameterSelectedModel>();
                    TimeList = item.ParameterList;
                    Time_List.ItemsSource = TimeList;
                    timeListHeight = TimeList.Count * 56;
                    Time_List.HeightRequest = 0;

                }
                else if (item.GroupID == "FuelParameter")
                {
                    FuelList = new List<ParameterSelectedModel>();
                    FuelList = item.ParameterList;
                    Fuel_List.ItemsSource = FuelList;
                    fuelListHeight = FuelList.Count * 56;
                    Fuel_List.HeightRequest = 0;
                }
                else if (item.GroupID == "DistanceParameter")
                {
                    DistanceList = new List<ParameterSelectedModel>();
                    DistanceList = item.ParameterList;
                    Distance_List.ItemsSource = DistanceList;
                    distanceListHeight = DistanceList.Count * 56;
                    Distance_List.HeightRequest = 0;

                }
            }
        }

        #endregion

        #region Icon_Tapped
        /// <summary>
        /// Uses the visibility of the plus icon as the expanded/collapsed state. Expanding sets the
        /// grid to timeListHeight, for example 4 time parameters give 224, and collapsing sets it
        /// back to 0. FinalGroupedParameterList must run first, or the grid expands to whatever
        /// height was stored before.
        /// </summary>
        void G1Icon_Tapped(object sender, EventArgs e)
        {
            if (G1Add.IsVisible)
            {
                G1Add.IsVisible = false;
                G1MainGrid.HeightRequest = timeListHeight;
                G1Minus.IsVisible = true;
            }
            else
            {
                G1Add.IsVisible = true;
                G1MainGrid.HeightRequest = 0;
                G1Minus.IsVisible = false;
            }
        }
        /// <summary>
        /// Same toggle as the time group, driven by G2Add's visibility and sized from
        /// fuelListHeight.
        /// </summary>
        void G2Icon_Tapped(object sender, EventArgs e)
        {
            if (G2Add.IsVisible)
            {
                G2Add.IsVisible = false;
                G2MainGrid.HeightRequest = fuelListHeight;
                G2Minus.IsVisible = true;
            }
            else
            {
                G2Add.IsVisible = true;
                G2MainGrid.HeightRequest = 0;
                G2Minus.IsVisible = false;
            }
        }
        /// <summary>
        /// Same toggle as the time group, driven by G3Add's visibility and sized from
        /// distanceListHeight.
        /// </summary>
        void G3Icon_Tapped(object sender, EventArgs e)
        {
            if (G3Add.IsVisible)
            {
                G3Add.IsVisible = false;
                G3MainGrid.HeightRequest = distanceListHeight;
                G3Minus.IsVisible = true;
            }
            else
            {
                G3Add.IsVisible = true;
                G3MainGrid.HeightRequest = 0;
                G3Minus.IsVisible = false;
            }
        }

        #endregion

        #region List

        /// <summary>
        /// Each list property raises OnPropertyChanged on set, so bindings see a whole-list
        /// replacement but not changes made inside the list.
        /// </summary>
        public List<ParameterSelectedModel> TimeList
        {
            get { return timeList; }
            set
            {
                timeList = value;
                OnPropertyChanged(nameof(TimeList));
            }
        }
        public List<ParameterSelectedModel> FuelList
        {
            get { return fuelList; }
            set
            {
                fuelList = value;
                OnPropertyChanged(nameof(FuelList));
            }
        }
        public List<ParameterSelectedModel> DistanceList
        {
            get { return distanceList; }
            set
            {
                distanceList = value;
                OnPropertyChanged(nameof(DistanceList));
            }
        }
        /// <summary>
        /// Backed by the field allTemperatureParameterList even though it holds every group;
        /// FinalGroupedParameterList reads from it.
        /// </summary>
        public List<ParameterSelectedModel> AllParameterList
        {
            get { return allTemperatureParameterList; }
            set
            {
                allTemperatureParameterList = value;
                OnPropertyChanged(nameof(AllParameterList));
            }
        }

        /// <summary>
        /// Clearing the selection on every tap keeps no row highlighted; exceptions from the reset
        /// are swallowed.
        /// </summary>
        private void TimeList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Time_List.SelectedItem = null;
            }
            catch (Exception ex)
            {

            }
        }
        void FuelList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Fuel_List.SelectedItem = null;
            }
            catch (Exception ex)
            {

            }
        }
        private void DistanceList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Distance_List.SelectedItem = null;
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Back Event
        /// <summary>
        /// Stops parameterMonitoring before returning false, so the platform's default back
        /// navigation still runs. The catch also returns false, so back navigation proceeds even if
        /// Stop throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                parameterMonitoring.Stop();
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        #endregion

        #region Reset Data
        /// <summary>
        /// BtnContinue stays disabled from the first tap until the dialog is cancelled, the routine
        /// finishes, or an exception is caught; each of these paths turns it back on. Any failure
        /// from reading the node, matching it, or running the routine ends in the catch, which
        /// shows the message and stack trace.
        /// </summary>
        async void btnReset_Clicked(object sender, EventArgs e)
        {

            try
            {


                BtnContinue.IsEnabled = false;

                var ans = await DisplayAlert("Alert", "Do you want to reset Service Trip Data", "Ok", "Cancel");
                if (ans)
                {
                    Working = true;
                    WorkingStatusText = "Proccessing..";

                    BackValue = true;
                    // The routine targets node ("1", "1", "0") and asks for 15 parameter codes on
                    // that same node. InputValue is null, so the routine runs with no input.
                    routine = new Routine
                    {
                        Code = "R1AGB",
                        Caption = " Reset TRIP Data in ECM",
                        InputValue = null,
                        NodeId = new NodeNameId("1", "1", "0"),
                        ParameterToMonitor = new Dictionary<NodeId, List<string>>()
                  {

            {
                new NodeNameId("1", "1", "0"),
                new List<string>()
                {
                    "P1LTK",
                    "P1FQ9",
                    "P1FQ3",
                    "P1FSW",
                    "P1FQ6",
                    "P1FQ2",
                    "P1LTL",
                    "P1FSU",
                    "P1FQ5",
                    "P1FSX",
                    "P1FQ4",
                    "P1FTQ",
                    "P1FRD",
                    "P1FSV",
                    "P1FTX"
                }
            }
                  }
                    };

                    // The node must be read before StartRoutineWithMonitoring, because that method
                    // builds its RoutineDefinition from the node field.
                    node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);

                    var parameterMonitoringOperation = new ParameterMonitoringOperation();
                    parameterMonitoringOperation.MonitoringInterval = 10;
                    // The routine keys its monitoring list by NodeId, but the operation needs Node
                    // objects, so each key is swapped for the product node with the same Id. First
                    // throws if physicalProduct has no such node, and the outer catch reports it.
                    parameterMonitoringOperation.ParameterCodes = new Dictionary<Node, List<string>>();

                    foreach (var item in routine.ParameterToMonitor)
                    {
                        parameterMonitoringOperation.ParameterCodes.Add(
                            physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)),
                            item.Value);
                    }
                    // Awaiting here keeps Working true and Continue disabled until the background
                    // wait in StartRoutineWithMonitoring ends.
                    await StartRoutineWithMonitoring(parameterMonitoringOperation);
                    Working = false;
                    BtnContinue.IsEnabled = true;
                }
                else
                {
                    BtnContinue.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                BtnContinue.IsEnabled = true;
                Working = false;
                await DisplayAlert("Alert", ex.Message + "\n\n" + ex.StackTrace, "OK");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and blocks it on a ManualResetEvent until the routine's
        /// observable reports an error or completes. An error is stored, the executor is stopped,
        /// and the exception is rethrown after the wait, so the returned task faults and
        /// btnReset_Clicked's catch handles it.
        /// </summary>
        Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {

                // Reset on each run; monitoring values are added on the main thread, so they are
                // never appended from the subscriber thread.
                _parameter = new List<string>();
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
                  serviceFactory.Log,
                  parameterMonitoring);
                var signal = new ManualResetEvent(false);
                Exception exception = null;

                // Each response is serialized to JSON, and the type to deserialize into is chosen
                // by a substring check. One response can match both checks and trigger two
                // AddPreCondition calls, first "OnPreCondition" and then "OnComplete".
                routineExecutor.Observable.Subscribe(response =>
                {
                    var parameterResponse = response as ParameterMonitoringResponse;
                    if (parameterResponse != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _parameter.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));
                        });
                    }
                    var routineResponse = JsonConvert.SerializeObject(response);
                    if (routineResponse.Contains("RoutineStatus"))
                    {
                        RoutineModel statusModel = JsonConvert.DeserializeObject<RoutineModel>(routineResponse);
                        AddPreCondition(statusModel.RoutineStatus, statusModel.State, statusModel.Progress, "OnPreCondition");
                    }
                    if (routineResponse.Contains("RoutineOutput"))
                    {
                        RootObject output = JsonConvert.DeserializeObject<RootObject>(routineResponse);
                        // The output's StatusByte is passed as the status with zero state and
                        // progress, so a StatusByte of 0 is treated as success by AddPreCondition.
                        AddPreCondition(output.StatusByte, 0, 0, "OnComplete");
                    }
                }, x =>
                {
                    exception = x;
                    routineExecutor.Stop();
                    signal.Set();
                }, () =>
                {

                    // BackValue was set to true when the reset started and is cleared only on
                    // normal completion; the error path leaves it true.
                    BackValue = false;
                    signal.Set();
                });

                // Start is called only after Subscribe, so no early responses are missed by this
                // subscriber.
                routineExecutor.Start();
                signal.WaitOne();
                if (exception != null)
                {
                    throw exception;
                }
            });
        }

        /// <summary>
        /// Reads all nodes from the vehicle, since an empty NodeId list is passed, asking for part
        /// numbers. It blocks its thread-pool thread on an AutoResetEvent until the reader errors
        /// or completes, then picks the requested node.
        /// </summary>
        Task<Node> ReadNodeFromVehicle(IActivityScheduler activityScheduler, NodeId nodeId)
        {
            return Task.Run(() =>
            {
                var reader = new NodeReader(activityScheduler, serviceFactory.Log, new List<NodeId>(), NodeProperties.PartNumbers);
                var nodes = new List<Node>();

                Exception exception = null;
                var autoReset = new AutoResetEvent(false);
                reader.Observable.Subscribe(x =>
                {
                    nodes.AddRange(x);
                },
                                            ex =>
                                            {
                                                // On a read error the busy indicator stays on with a
                                                // new status text; the exception is then rethrown
                                                // after the wait.
                                                Working = true;
                                                WorkingStatusText = "Test in progress....";
                                                exception = ex;
                                                
                                                autoReset.Set();
                                            }, () =>
                                            {
                                                
                                                autoReset.Set();
                                            });

                reader.ExecuteAsync();
                autoReset.WaitOne();

                if (exception != null)
                {
                    throw exception;
                }

                // Ids are compared as strings, so ids of different types that print the same text
                // still match. No match raises an exception naming the requested id.
                var result = nodes.FirstOrDefault(node => node.NodeId.Id.ToString() == nodeId.Id.ToString());
                if (result == null)
                {
                    throw new Exception($"Node {nodeId.Id} not found in the product.");
                }

                return result;
            });
        }
        #endregion

        #region
        /// <summary>
        /// Runs on the main thread so alerts and navigation are safe from the subscriber thread.
        /// state and progress are accepted but do not affect the branch taken. Status 0 only shows
        /// success for "OnComplete"; statuses 8, 10, 14 and 15 also stop the executor and clear
        /// Working, while 1 and 45 only show an alert. Any other status does nothing.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (status == 0 && eventType == "OnComplete")
                {
                    // Only the "Ok" answer closes the page; "cancel" leaves the user on the reset
                    // screen.
                    var ans = await this.DisplayAlert("Alert", "Reset Completed successfully.", "Ok", "cancel");
                    if (ans)
                    {
                        await Navigation.PopAsync();
                    }
                }
                else if (status == 1)
                {
                    // These alerts are not awaited, so the stop and Working reset below run while
                    // the dialog is still open.
                    this.DisplayAlert("Alert", "Test Stopped.", "Ok");
                }
                else if (status == 8)
                {

                    DisplayAlert("Error", "Vehicle moving", "Ok");
                    if (routineExecutor != null)
                    {
                        routineExecutor.Stop();
                    }
                    Working = false;

                }
                else if (status == 10)
                {
                    DisplayAlert("Error", "Stop the engine", "Ok");
                    if (routineExecutor != null)
                    {
                        routineExecutor.Stop();
                    }
                    Working = false;
                }
                else if (status == 15)
                {
                    DisplayAlert("Error", "Parking Break in off condition", "Ok");
                    if (routineExecutor != null)
                    {
                        routineExecutor.Stop();
                    }
                    Working = false;
                }
                else if (status == 14)
                {
                    DisplayAlert("Error", "Release the accelerator pedal", "Ok");
                    if (routineExecutor != null)
                    {
                        routineExecutor.Stop();
                    }
                    Working = false;
                }
                else if (status == 45)
                {
                    this.DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again \n 2.Look for reason that will negatively affect normal warming of the system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }

            });
        }
        #endregion

        #region BackEvent
        async void BtnBackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        #endregion
        #region BtnHomeClicked

        async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop body runs once (i = 1), removing the page just below this one, so the
            // PopAsync after it returns two levels back.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        #endregion

        #region BtnExitClicked

        async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        #endregion

        /// <summary>
        /// Continue simply closes the page; btnReset_Clicked keeps it disabled while a reset is in
        /// progress.
        /// </summary>
        private void BtnContinue_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
