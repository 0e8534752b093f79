/*
 * Loads a fixed set of service-trip time, fuel and distance parameters from the engine ECU and
 * shows them on the page as two-decimal values. The constructor builds three display lists and a
 * combined copy of them. StartLiveParameter turns the combined list into a node-to-parameter-ID
 * map, and StartRoutine runs a parameter-monitoring session with that map on a worker thread. Each
 * monitoring response is applied on the main thread, where matching entries get their values
 * parsed and rewritten. After the first response is applied, or fails, the grouped list is built
 * once and monitoring is stopped, and the IsFirstTime flag and the shared Para map carry this
 * state between the steps.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.ServiceTrip
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceTripPage : BasePage
    {
        /// <summary>
        /// Scheduler handed to ParameterMonitoring in StartRoutine; it is assigned in the
        /// constructor before the parameter load starts, because that load reads it.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        double timeListHeight;
        double fuelListHeight;
        double distanceListHeight;
        Routine routine;
        bool BackValue = false;
        private IRoutineExecutor routineExecutor;
        private Node node;
        private ParameterMonitoring parameterMonitoring;
        private List<ParameterSelectedModel> timeList;
        private List<ParameterSelectedModel> fuelList;
        private List<ParameterSelectedModel> distanceList;
        private List<ParameterSelectedModel> allTemperatureParameterList;
        public List<string> _parameter { get; set; } = null;
        /// <summary>
        /// Reset to a new list each time StartRoutine runs, then filled on the main thread with one
        /// "code - value" line per monitored value, across every response received.
        /// </summary>
        public List<string> Parameters { get; set; } = null;



        /// <summary>
        /// Guards the one-time finish: the first response handler, whether it succeeds or fails,
        /// flips this to false, builds the grouped list and stops monitoring; later responses still
        /// update values but skip that step.
        /// </summary>
        private bool IsFirstTime = true;
        /// <summary>
        /// Node-to-parameter-ID map built by StartLiveParameter and passed to
        /// ParameterMonitoringOperation. Entries are added with Add, so a second group for a node
        /// already present throws ArgumentException, which StartLiveParameter's catch turns into an
        /// alert.
        /// </summary>
        Dictionary<Torronix.Apis.Domain.Products.Node, List<string>> Para { get; } = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>();
        /// <summary>
        /// Every exception during setup is swallowed here, so a failure in InitializeComponent
        /// leaves the page without the scheduler and without a parameter load, and shows no
        /// message. The scheduler is stored before InitializeParameterList because that call starts
        /// the monitoring that uses it.
        /// </summary>
        public ServiceTripPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();

                this.activityScheduler = activityScheduler;
                InitializeParameterList();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the three display lists with fixed parameter IDs, units and key names, all of ECU
        /// type "EMS", unselected and with empty values, then copies them into AllParameterList and
        /// starts the live read. Calling it a second time would start another read with the same
        /// Para map, whose Add then fails for the EMS node.
        /// </summary>
        public void InitializeParameterList()
        {
            //1. Moving / Drive
            //2. Cruise Control
            //3. Idle (All)
            //4. Highest Gear
            //5. PTO
            //6. Total
            TimeList = new List<ParameterSelectedModel>
            {
                new ParameterSelectedModel{ Description = "1. Moving / Drive", ECUType = "EMS", ParametersID = "P1LTK", Selected = false, Unit = "H", Values="", KeyName = "", GroupName="TimeParameter" },
                new ParameterSelectedModel{ Description = "2. Cruise Control", ECUType = "EMS", ParametersID = "P1FQ9", Selected = false, Unit = "H", Values="", KeyName = "", GroupName="TimeParameter"},
                new ParameterSelectedModel{ Description = "3. Idle (All)", ECUType = "EMS", ParametersID = "P1FQ3", Selected = false, Unit = "H", Values="", KeyName = "IDLE_TIME" , GroupName="TimeParameter"},
                new ParameterSelectedModel{ Description = "4. Highest Gear", ECUType = "EMS", ParametersID = "P1FSW", Selected = false, Unit = "H", Values="", KeyName = "highestErrorAtAction" , GroupName="TimeParameter"},
                new ParameterSelectedModel{ Description = "5. PTO", ECUType = "EMS", ParametersID = "P1FQ6", Selected = false, Unit = "H", Values="" ,KeyName = "highestOutsideLimit", GroupName="TimeParameter"},
                new ParameterSelectedModel{ Description = "6. Total", ECUType = "EMS", ParametersID = "P1FQ2", Selected = false, Unit = "H", Values="", KeyName = "latestActionDuration" , GroupName="TimeParameter"},
            };

            //1.Moving /Drive
            //2.Cruise Control
            //3.Idle
            //4.Highest Gear
            //5.PTO
            //6.Total
            FuelList = new List<ParameterSelectedModel>
            {
                new ParameterSelectedModel{ Description = "1. Moving /Drive", ECUType = "EMS", ParametersID = "P1LTL", Selected = false, Unit = "L", Values="" , KeyName = "", GroupName="FuelParameter"},
                new ParameterSelectedModel{ Description = "2. Cruise Control", ECUType = "EMS", ParametersID = "P1FSU", Selected = false, Unit = "L", Values="" ,KeyName = "highestErrorAtAction" , GroupName="FuelParameter"},
                new ParameterSelectedModel{ Description = "3. Idle", ECUType = "EMS", ParametersID = "P1FQ5", Selected = false, Unit = "L", Values="" ,KeyName = "highestOutsideLimit" , GroupName="FuelParameter"},
                new ParameterSelectedModel{ Description = "4. Highest Gear", ECUType = "EMS", ParametersID = "P1FSX", Selected = false, Unit = "L", Values="" , KeyName = "latestActionDuration", GroupName="FuelParameter"},
                new ParameterSelectedModel{ Description = "5. PTO", ECUType = "EMS", ParametersID = "P1FQ4", Selected = false, Unit = "L", Values="" , KeyName = "latestDurationOutsideLimit" , GroupName="FuelParameter"},
                new ParameterSelectedModel{ Description = "6. Total", ECUType = "EMS", ParametersID = "P1FTQ", Selected = false, Unit = "L", Values="" , KeyName = "totalNumberOfActions" , GroupName="FuelParameter"},
            };

            //1.Cruise Control
            //2.Highest Gear
            //3.Total
            DistanceList = new List<ParameterSelectedModel>
            {
                new ParameterSelectedModel{ Description = "1. Cruise Control", ECUType = "EMS", ParametersID = "P1FRD", Selected = false, Unit = "Km", Values="", KeyName = "highestErrorAtAction", GroupName="DistanceParameter" },
                new ParameterSelectedModel{ Description = "2. Highest Gear", ECUType = "EMS", ParametersID = "P1FSV", Selected = false, Unit = "Km", Values="", KeyName = "highestOutsideLimit" , GroupName="DistanceParameter"},
                new ParameterSelectedModel{ Description = "3. Total", ECUType = "EMS", ParametersID = "P1FTX", Selected = false, Unit = "Km", Values="" ,KeyName = "latestActionDuration" , GroupName="DistanceParameter"},
            };

            // AllParameterList holds new copies of every entry, so values written to its items
            // during monitoring do not change the objects in TimeList, FuelList or DistanceList.
            // The combined list has 6 + 6 + 3 = 15 entries, in time, fuel, distance order.
            AllParameterList = new List<ParameterSelectedModel>();
            foreach (var item in TimeList)
            {
                AllParameterList.Add(new ParameterSelectedModel
                {
                    Description = item.Description,
                    ECUType = item.ECUType,
                    GroupName = item.GroupName,
                    KeyName = item.KeyName,
                    NodeType = item.NodeType,
                    ParametersID = item.ParametersID,
                    Selected = item.Selected,
                    Unit = item.Unit,
                    Values = item.Values
                });
            }

            foreach (var item in FuelList)
            {
                AllParameterList.Add(new ParameterSelectedModel
                {
                    Description = item.Description,
                    ECUType = item.ECUType,
                    GroupName = item.GroupName,
                    KeyName = item.KeyName,
                    NodeType = item.NodeType,
                    ParametersID = item.ParametersID,
                    Selected = item.Selected,
                    Unit = item.Unit,
                    Values = item.Values
                });
            }

            foreach (var item in DistanceList)
            {
                AllParameterList.Add(new ParameterSelectedModel
                {
                    Description = item.Description,
                    ECUType = item.ECUType,
                    GroupName = item.GroupName,
                    KeyName = item.KeyName,
                    NodeType = item.NodeType,
                    ParametersID = item.ParametersID,
                    Selected = item.Selected,
                    Unit = item.Unit,
                    Values = item.Values
                });
            }

            // Starts reading at once; this returns before any value arrives, because the
            // monitoring itself runs in StartRoutine's task.
            StartLiveParameter(AllParameterList);
        }

        /// <summary>
        /// Groups the entries by ECU type, maps each known type to a fixed node of physicalProduct,
        /// and registers that node's parameter IDs in Para before starting the routine. Types other
        /// than EMS, IECU, ACM and TGW2 are dropped silently. With the lists built in
        /// InitializeParameterList, all 15 entries are EMS, so Para ends with one key, the node
        /// "(1.1.0)", holding 15 IDs.
        /// </summary>
        public void StartLiveParameter(List<ParameterSelectedModel> paraModels)
        {
            try
            {
                // Working stays true until a response is applied or an error is reported; each of
                // those paths clears it on the main thread.
                Working = true;
                WorkingStatusText = "Test in proccess";
                // GroupBy keeps the order in which each ECU type first appears, and each group's
                // IDs stay in list order.
                foreach (var item in paraModels.GroupBy(u => u.ECUType).Select(grp => new { GroupID = grp.Key, ParameterList = grp.ToList() }).ToList())
                {
                    if (item.GroupID == "EMS")
                    {
                        var myList = new List<string>();
                        foreach (var paraItem in item.ParameterList)
                        {
                            myList.Add(paraItem.ParametersID);
                        }
                        // First throws InvalidOperationException when physicalProduct has no node
                        // with this ID; the catch below then clears Working and shows the message,
                        // and no routine starts. The same holds for the other three node lookups.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(1.1.0)")), myList);
                    }
                    else if (item.GroupID == "IECU")
                    {
                        var myList = new List<string>();
                        foreach (var paraItem in item.ParameterList)
                        {
                            myList.Add(paraItem.ParametersID);
                        }
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(6.2.0)")), myList);
                    }
                    else if (item.GroupID == "ACM")
                    {
                        var myList = new List<string>();
                        foreach (var paraItem in item.ParameterList)
                        {
                            myList.Add(paraItem.ParametersID);
                        }
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(2.1.0)")), myList);
                    }
                    else if (item.GroupID == "TGW2")
                    {
                        var myList = new List<string>();
                        foreach (var paraItem in item.ParameterList)
                        {
                            myList.Add(paraItem.ParametersID);
                        }
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(12.1.0)")), myList);
                    }
                }
                // The continuation runs only when the StartRoutine task faults, that is when
                // creating, subscribing or starting the monitor throws inside Task.Run; errors
                // reported later by the observable go through its error callback instead. The
                // alert is marshalled to the main thread because the continuation may run off it.
                StartRoutine().ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                {
                    Working = false;
                    // t.Exception is an AggregateException; GetBaseException unwraps it to the
                    // root error, whose message and stack trace are shown together.
                    DisplayAlert("Error", t.Exception.GetBaseException().Message + t.Exception.GetBaseException().StackTrace, "Ok");
                }), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                // Catches failures on the calling thread, such as a missing node or a duplicate
                // Para key, before any routine starts.
                Working = false;
                DisplayAlert("Error", e.Message + e.StackTrace, "Ok");
            }
        }

        /// <summary>
        /// Creates the monitor, subscribes response, error and completion handlers, then starts it,
        /// all inside a thread-pool task so the caller is not blocked. The returned task completes
        /// when Start returns.
        /// </summary>
        private Task StartRoutine()
        {
            return Task.Run(() =>
            {
                // Resetting here drops lines from any earlier run; after this the list is only
                // filled from the main thread.
                Parameters = new List<string>();

                // The monitor gets the shared Para map and the value 5 through
                // ParameterMonitoringOperation, plus the logger from serviceFactory.
                parameterMonitoring = new ParameterMonitoring(
                activityScheduler,
                "XW000002",
                serviceFactory.Log,
                new ParameterMonitoringOperation(
                    Para,
                    5
                    ),
                new Guid());

                // signal, listOfResponses, error and isCompleted are local to this run and are set
                // by the observer callbacks on the thread that delivers notifications.
                var signal = new ManualResetEvent(false);
                var listOfResponses = new List<IResponse>();

                Exception error = null;
                bool isCompleted = false;

                // Subscribing before the Start call at the end of this task means the handlers are
                // attached when monitoring begins.
                parameterMonitoring.Observable
                    .Subscribe(response =>
                {
                    try
                    {
                        // Only ParameterMonitoringResponse instances update the page; any other
                        // response type is just recorded in listOfResponses.
                        if (response is ParameterMonitoringResponse parameterResponse)
                        {
                            // All page updates for a response are queued to the main thread, so
                            // the observer returns at once and bound values and Working change on
                            // the UI thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    // Adds one line for every monitored value, using ValueToString
                                    // with empty description and key name. This runs before the
                                    // per-entry parsing, so these lines are kept even when parsing
                                    // below fails.
                                    Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + LiveParameterItem.ValueToString(x.Value.Value, "", "")));


                                    // At most AllParameterList.Count values are taken, 15 here,
                                    // and processed last to first; values beyond the 15th are
                                    // ignored. Entries are matched by parameter ID, so the order
                                    // only matters when an ID appears more than once: the earliest
                                    // occurrence is applied last and wins.
                                    foreach (var seItem in parameterResponse.MonitoringValues.Take(AllParameterList.Count).Reverse())
                                    {
                                        // An ID with no entry in AllParameterList yields an empty
                                        // sequence, so that value changes nothing.
                                        var parameterItems = AllParameterList.Where(x => x.ParametersID == seItem.Key.ParameterCode);
                                        if (parameterItems != null)
                                        {
                                            foreach (var item in parameterItems)
                                            {
                                                // Every ID built in InitializeParameterList has its
                                                // own branch, and each does the same: text from
                                                // ValueToString with the entry's description and key
                                                // name, parsed as a double and written back with two
                                                // decimals. For example, text "12.3456" parses to
                                                // 12.3456 and is stored as "12.35".
                                                if (item.ParametersID == "P1LTK")
                                                {
                                                    var valueJson =JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    // Parsing uses the invariant culture, so the text
                                                    // must use '.' as the decimal separator. A
                                                    // FormatException here jumps to the catch below. The
                                                    // remaining entries are then skipped; the catch
                                                    // reports the error and, on the first response,
                                                    // builds the grouped list and stops monitoring.
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    // The "0.00" format rounds to two decimal places; no
                                                    // culture is passed here, so the decimal separator
                                                    // of the result comes from the current culture.
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FQ9")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    // As in the first branch, a parse failure here ends
                                                    // processing of this response and goes to the catch
                                                    // below.
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FQ3")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FSW")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FQ6")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FQ2")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1LTL")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FSU")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FQ5")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FSX")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FQ4")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FTQ")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FRD")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FSV")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                                else if (item.ParametersID == "P1FTX")
                                                {
                                                    var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = String.Format("{0:0.00}", parsedValue);
                                                }
                                            }
                                        }
                                    }
                                    // Cleared after every applied response, not only the first.
                                    Working = false;
                                    // Only the first response builds the grouped list and stops
                                    // monitoring; any later response still updates values and
                                    // Parameters but skips this block.
                                    if (IsFirstTime)
                                    {
                                        IsFirstTime = false;

                                        FinalGroupedParameterList();
                                        // Reached once, on the main thread, through the
                                        // IsFirstTime guard.
                                        this.parameterMonitoring.Stop();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // On a parse or lookup failure the same one-time finish runs,
                                    // so the grouped list is built from whatever values were
                                    // written before the failure, and the remaining entries keep
                                    // their earlier values.
                                    Working = false;
                                    if (IsFirstTime)
                                    {
                                        IsFirstTime = false;
                                        FinalGroupedParameterList();
                                        this.parameterMonitoring.Stop();
                                    }
                                    // Only the message is shown here, without the stack trace that
                                    // the alerts in StartLiveParameter include.
                                    DisplayAlert("Error", e.Message, "Ok");
                                }
                            });
                        }

                        // Every response of any type is kept here on the notifying thread; the
                        // catch below swallows any exception from this handler, so it does not
                        // propagate back into the observable.
                        listOfResponses.Add(response);
                    }
                    catch (Exception)
                    {
                    }
                },
                x =>
                {
                    // In the error callback, Working is cleared and the error shown on the main
                    // thread.
                    signal.Set();
                    // IsFirstTime is not changed on this path, so an error before the first
                    // response leaves FinalGroupedParameterList uncalled and monitoring not
                    // stopped by this page.
                    error = x;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Working = false;
                        DisplayAlert("Error", x.Message, "Ok");
                    });
                },
                () =>
                {
                    // Completion sets the signal and the flag but leaves Working and the displayed
                    // values unchanged.
                    signal.Set();
                    isCompleted = true;
                });
                // Para was filled by StartLiveParameter before this task was started, so the
                // operation receives every node's parameter IDs.
                parameterMonitoring.Start();
            });
        }
    }


}
