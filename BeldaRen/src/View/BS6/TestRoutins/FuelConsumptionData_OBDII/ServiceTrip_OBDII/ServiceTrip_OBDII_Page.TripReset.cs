/*
 * Drives a service trip reset page: it splits the selected parameters into collapsible time, fuel
 * and distance lists, and runs an ECM reset routine once the user confirms. On reset,
 * btnReset_Clicked builds the routine, reads its node through ReadNodeFromVehicle, then awaits
 * StartRoutineWithMonitoring. That method blocks a pool thread on a wait handle until the executor
 * reports an error or completion. Each executor response is serialized to JSON, checked for known
 * keys and passed to AddPreCondition, which shows the result on the main thread. The methods share
 * the routine, node, routineExecutor, Working and BackValue members. The node must be read before
 * the routine starts because the routine definition takes this.node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Models;
using BeldaRen.View.BS6.LiveParameter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using BeldaRen.View.TestRoutins.UreaSprayTest;
using System.Reactive.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.ServiceTrip_OBDII
{
    using RootObject = BeldaRen.View.TestRoutins.UreaSprayTest.RootObject;
    public partial class ServiceTrip_OBDII_Page : BeldaRen.Views.BasePage
    {
        /// <summary>
        /// Groups AllParameterList by GroupName and compares each group's GroupID with three fixed
        /// strings; a group with any other ID is skipped, and a missing group leaves its list and
        /// stored height unchanged. Each known list starts collapsed at height 0. A null
        /// AllParameterList makes GroupBy throw ArgumentNullException.
        /// </summary>
        public void FinalGroupedParameterList()
        {
            List<ListGrouping<string, List<ParameterSelectedModel>>> groups = AllParameterList.GroupBy(u => u.GroupName)
                                               .Select(grp => new ListGrouping<string, List<ParameterSelectedModel>>(grp.Key, grp.ToList()))
                                               .ToList();
            foreach (var item in groups)
            {
                if (item.GroupID == "TimeParameter")
                {
                    TimeList = new List<ParameterSelectedModel>();
                    TimeList = item.ParameterList;
                    Time_List.ItemsSource = TimeList;
                    // Stores the expanded height at 56 units per row for the matching icon tap
                    // handler to use later, so 4 time parameters give 224.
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
        /// <summary>
        /// G1Add being visible means the time section is collapsed; a tap expands it to
        /// timeListHeight and shows the minus icon, and the next tap collapses it to 0 again. The
        /// height is whatever FinalGroupedParameterList last stored.
        /// </summary>
        private void G1Icon_Tapped(object sender, EventArgs e)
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
        /// Same add/minus toggle for the fuel section, using fuelListHeight.
        /// </summary>
        private void G2Icon_Tapped(object sender, EventArgs e)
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
        /// Same add/minus toggle for the distance section, using distanceListHeight.
        /// </summary>
        private void G3Icon_Tapped(object sender, EventArgs e)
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

        /// <summary>
        /// Each list setter raises a change notification under a literal name, so renaming a
        /// property needs the string changed with it.
        /// </summary>
        public List<ParameterSelectedModel> TimeList
        {
            get => timeList;
            set
            {
                timeList = value;
                OnPropertyChanged("TimeList");
            }
        }

        public List<ParameterSelectedModel> FuelList
        {
            get => fuelList;
            set
            {
                fuelList = value;
                OnPropertyChanged("FuelList");
            }
        }
        public List<ParameterSelectedModel> DistanceList
        {
            get => distanceList;
            set
            {
                distanceList = value;
                OnPropertyChanged("DistanceList");
            }
        }
        /// <summary>
        /// Backed by allTemperatureParameterList; FinalGroupedParameterList reads this list as its
        /// only input.
        /// </summary>
        public List<ParameterSelectedModel> AllParameterList
        {
            get => allTemperatureParameterList;
            set
            {
                allTemperatureParameterList = value;
                OnPropertyChanged("AllParameterList");
            }
        }
        /// <summary>
        /// Clears the selection after every tap so no row stays highlighted; any exception from
        /// this is swallowed.
        /// </summary>
        void TimeList_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            try
            {
                Time_List.SelectedItem = null;
            }
            catch (Exception) { }
        }


        void FuelList_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            try
            {
                Fuel_List.SelectedItem = null;
            }
            catch (Exception) { }
        }


        void DistanceList_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            try
            {
                Distance_List.SelectedItem = null;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Stops the routine executor and the monitoring field before the page is left. Both paths
        /// return false, so the default back navigation goes ahead even if stopping throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                routineExecutor?.Stop();
                parameterMonitoring.Stop();
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async void btnReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Once confirmed, the continue button stays disabled until the routine finishes or
                // fails. If the user cancels the confirmation, it stays as it was.
                if (await DisplayAlert("Alert", "Do you want to reset Service Trip Data", "Ok", "Cancel"))
                {
                    // Disables continue, shows the busy indicator and sets BackValue; the
                    // completion callback in StartRoutineWithMonitoring clears BackValue again.
                    BtnContinue.IsEnabled = false;
                    this.Working = true;
                    this.WorkingStatusText = "Proccessing..";
                    BackValue = true;
                    // The routine targets node "1","1","0", and the same node is the only key of
                    // ParameterToMonitor, with 15 parameter codes to watch while it runs.
                    this.routine = new Models.Routine
                    {
                        Code = "R1AGB",
                        Caption = " Reset TRIP Data in ECM",
                        InputValue = null,
                        NodeId = new Torronix.Apis.Domain.Products.NodeNameId("1", "1", "0"),

                        ParameterToMonitor = new Dictionary<Torronix.Apis.Domain.Products.NodeId, List<string>>
                        {
                             { new Torronix.Apis.Domain.Products.NodeNameId("1", "1", "0"), new List<string> { "P1LTK", "P1FQ9", "P1FQ3", "P1FSW", "P1FQ6", "P1FQ2", "P1LTL", "P1FSU", "P1FQ5", "P1FSX", "P1FQ4", "P1FTQ", "P1FRD", "P1FSV", "P1FTX" } }
                        },
                    };
                    // Must finish before StartRoutineWithMonitoring, whose RoutineDefinition takes
                    // this.node; it throws if the vehicle does not report this node.
                    this.node = await this.ReadNodeFromVehicle(this.activityScheduler, this.routine.NodeId);
                    // This monitoring operation is a local variable. It runs inside routineExecutor,
                    // which OnBackButtonPressed stops together with the parameterMonitoring field.
                    var parameterMonitoring = new ParameterMonitoringOperation()
                    {
                        MonitoringInterval = 10,
                        ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>()
                    };
                    // Swaps each NodeId key for the matching Node in physicalProduct.Nodes by Id;
                    // First throws InvalidOperationException when no node matches, which ends in
                    // the catch below.
                    foreach (var item in routine.ParameterToMonitor)
                    {
                        parameterMonitoring.ParameterCodes.Add(this.physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                    }
                    // An exception stored by the executor's error callback is rethrown inside the
                    // task, so this await throws and the catch shows its message and stack trace.
                    await this.StartRoutineWithMonitoring(parameterMonitoring);
                    this.Working = false;
                    BtnContinue.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                BtnContinue.IsEnabled = true;
                this.Working = false;
                await DisplayAlert("Alert", ex.Message + "\n\n" + ex.StackTrace, "OK");
            }
        }

        /// <summary>
        /// Runs the routine on a pool thread and blocks that thread until the executor's error or
        /// completion callback sets the signal. The returned task faults with the reported
        /// exception, or finishes normally on completion.
        /// </summary>
        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {

            return Task.Run(() =>
            {
                // Reset for each run; monitoring values are appended to it on the main thread as
                // "code - value" strings.
                this._parameter = new List<string>();
                var routineDefinition = new RoutineDefinition()
                {
                    RoutineCode = this.routine.Code,
                    RoutineInput = this.routine.InputValue,
                    Node = this.node
                };

                this.routineExecutor = new RoutineWithMonitoring(this.activityScheduler, "XW000002", routineDefinition, serviceFactory.Log, parameterMonitoring);
                // Manual reset, so once set it stays set; either terminal callback releases the
                // WaitOne below.
                var signal = new ManualResetEvent(false);
                Exception exception = null;
                // A response is first tested as a monitoring response, then serialized to JSON and
                // searched for key names as substrings. A response holding both keys is handled
                // twice, once as a status and once as an output.
                this.routineExecutor.Observable.Subscribe(response =>
                {
                    var parameterResponse = response as ParameterMonitoringResponse;
                    if (parameterResponse != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            //Update The monitoring values.
                            this._parameter.AddRange((parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ViewModels.ParameterItem.ValueToString(x.Value.Value))));

                        });
                    }
                    string res = Newtonsoft.Json.JsonConvert.SerializeObject(response);
                    if (res.Contains("RoutineStatus"))
                    {
                        var jsonobj = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.RoutineModel.RoutineModel>(res);
                        // Passed as "OnPreCondition", so a status of 0 here is ignored by
                        // AddPreCondition; only the output path below can report success.
                        AddPreCondition(jsonobj.RoutineStatus, jsonobj.State, jsonobj.Progress, "OnPreCondition");
                    }
                    if (res.Contains("RoutineOutput"))
                    {
                        RootObject jsonobj = Newtonsoft.Json.JsonConvert.DeserializeObject<RootObject>(res);
                        // State and progress are passed as 0 because this path only carries the
                        // status byte.
                        AddPreCondition(jsonobj.StatusByte, 0, 0, "OnComplete");
                    }
                }, x => { exception = x; routineExecutor.Stop(); signal.Set(); }, () => { BackValue = false; signal.Set(); });

                // The callbacks are subscribed before Start, and WaitOne then holds the thread
                // until one of the terminal callbacks sets the signal.
                routineExecutor.Start();
                signal.WaitOne();

                if (exception != null)
                {
                    throw exception;
                }
            });
        }

        /// <summary>
        /// Reads identification properties from the vehicle through a NodeReader built with an
        /// empty NodeId list. It collects every node emitted until the reader ends, then returns
        /// the one whose Id matches nodeId.
        /// </summary>
        private Task<Torronix.Apis.Domain.Products.Node> ReadNodeFromVehicle(IActivityScheduler activityScheduler, Torronix.Apis.Domain.Products.NodeId nodeId)
        {
            return Task.Run(() =>
            {
                var nodeReader = new NodeReader(activityScheduler, serviceFactory.Log, new List<Torronix.Apis.Domain.Products.NodeId>(), NodeProperties.Identification);
                var nodes = new List<Torronix.Apis.Domain.Products.Node>();

                Exception exception = null;
                // Set by either the error or the completion callback; WaitOne below is what makes
                // the result wait for ExecuteAsync, whose call is not awaited.
                var autoReset = new AutoResetEvent(false);
                nodeReader.Observable
                    .Subscribe(
                        x => { nodes.AddRange(x); },
                        ex =>
                        {
                            this.Working = true;
                            this.WorkingStatusText = "Test in progress....";
                            exception = ex;
                            autoReset.Set();
                        },
                        () =>
                        {
                            autoReset.Set();
                        });
                nodeReader.ExecuteAsync();
                autoReset.WaitOne();
                // A reader error is rethrown here, so the caller's await fails before any routine
                // is built.
                if (exception != null)
                {
                    throw exception;
                }

                // Ids are compared by their string forms, so two Id values match when their
                // ToString output is equal.
                var foundNode = nodes.FirstOrDefault(node => node.NodeId.Id.ToString() == nodeId.Id.ToString());
                if (foundNode == null)
                {
                    throw new Exception($"Node {nodeId.Id} not found in the product.");
                }
                return foundNode;
            });

        }
        /// <summary>
        /// Maps a routine status byte to a user message on the main thread. Status 0 counts as
        /// success only for the "OnComplete" type. Statuses 8, 10, 15 and 14 stop the executor and
        /// clear Working. Statuses 1 and 45 only inform. Any other status is ignored. The state and
        /// progress arguments are not read.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (status == 0 && eventType == "OnComplete")
                {
                    // The page is popped only if the user picks Ok; Cancel leaves the page open.
                    if (await this.DisplayAlert("Alert", "Reset Completed successfully.", "Ok", "cancel"))
                    {
                        await Navigation.PopAsync();
                    }
                }
                else if (status == 1)
                {
                    // None of the alerts in these branches is awaited, so in the error branches
                    // the executor is stopped and Working cleared while the alert is still on
                    // screen.
                    DisplayAlert("Alert", "Test Stopped.", "Ok");
                }
                else if (status == 8)
                {
                    DisplayAlert("Error", "Vehicle moving", "Ok");
                    routineExecutor?.Stop();
                    this.Working = false;
                }
                else if (status == 10)
                {
                    DisplayAlert("Error", "Stop the engine", "Ok");
                    routineExecutor?.Stop();
                    this.Working = false;
                }
                else if (status == 15)
                {
                    DisplayAlert("Error", "Parking Break in off condition", "Ok");
                    routineExecutor?.Stop();
                    this.Working = false;
                }
                else if (status == 14)
                {
                    DisplayAlert("Error", "Release the accelerator pedal", "Ok");
                    routineExecutor?.Stop();
                    this.Working = false;
                }
                else if (status == 45)
                {

                    DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again \n 2.Look for reason that will negatively affect normal warming of the system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
            });
        }

        /// <summary>
        /// Pops only the current page.
        /// </summary>
        async void BtnBackClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
        async void BtnHomeClicked(System.Object sender, System.EventArgs e)
        {
            // The loop body runs exactly once (i is 1 only). It removes the page just below the
            // current one, and the pop then goes back two levels: stack A, B, C becomes A, C and
            // then A. Count - 2 must be a valid index, so the stack needs at least two pages.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        /// <summary>
        /// Pops only the current page, the same as the back button.
        /// </summary>
        async void BtnExitClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Pops the current page; btnReset_Clicked keeps this button disabled while a reset runs.
        /// </summary>
        void BtnContinue_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
