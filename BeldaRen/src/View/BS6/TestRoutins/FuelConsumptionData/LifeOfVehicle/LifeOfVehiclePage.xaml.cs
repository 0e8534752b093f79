/*
 * Builds a fixed set of sixteen parameters, all with ECU type "EMS", grouped as time, fuel and
 * distance readings. It reads their current values from the vehicle and shows them as two-decimal
 * numbers. The constructor calls InitializeParameterList, which fills the three grouped lists and
 * a flat copy, AllParameterList, then passes that copy to StartLiveParameter. StartLiveParameter
 * turns the copy into the node-to-parameter map Para and starts StartRoutine on a worker thread.
 * StartRoutine runs a ParameterMonitoring activity and sends each response to the main thread,
 * where matching AllParameterList rows get their Values. After the first response the page calls
 * FinalGroupedParameterList and stops monitoring, so it shows one snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging.OnlineLogProvider;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.LifeOfVehicle
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LifeOfVehiclePage : BasePage
    {
        /// <summary>
        /// Scheduler passed into the constructor; StartRoutine hands it to ParameterMonitoring, so
        /// it must be set before InitializeParameterList starts the routine.
        /// </summary>
        private IActivityScheduler activityScheduler;
        private double timeListHeight;
        private double fuelListHeight;
        private double distanceListHeight;

        /// <summary>
        /// The base page receives the products and user, and this class later reads
        /// physicalProduct.Nodes from it. Building the page also starts a live read, because
        /// InitializeParameterList ends by calling StartLiveParameter.
        /// </summary>
        public LifeOfVehiclePage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base (serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Any exception from loading the XAML or building the lists is caught here and not
            // reported. In that case the page opens without starting a read.
            try
            {
                // The XAML must load before the lists are built, because the properties set next
                // may be bound to controls it creates.
                InitializeComponent();
                this.activityScheduler = activityScheduler;
                // Called last so that activityScheduler is already stored when the routine starts.
                InitializeParameterList();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Created anew by StartRoutine on each run. The response handler uses it to stop
        /// monitoring after the first response.
        /// </summary>
        ParameterMonitoring parameterMonitoring;
        /// <summary>
        /// Creates fresh list objects on every call. Each row starts with Selected false and empty
        /// Values, and the later response handling replaces Values.
        /// </summary>
        public void InitializeParameterList()
        {
             // Six time rows in hours, each identified by ParametersID. The response handler
             // matches incoming parameter codes against ParametersID, so each ID must stay unique
             // across all three lists.
             TimeList = new List<ParameterSelectedModel>
             {
                    new ParameterSelectedModel(){ Description = "1. Moving / Drive", ECUType = "EMS",ParametersID = "P1ASV", Selected = false, Unit = "H" , Values = "",KeyName = "",GroupName = "TimeParameter" },
                    new ParameterSelectedModel(){ Description = "2. Cruise Control",ECUType = "EMS", ParametersID = "P1ASR", Selected = false, Unit = "H", Values ="",KeyName = "",GroupName = "TimeParameter" },
                    new ParameterSelectedModel(){ Description = "3. Idle (All)",ECUType = "EMS", ParametersID = "P1ATE", Selected = false, Unit = "H" ,Values = "",KeyName = "",GroupName = "TimeParameter"},
                    new ParameterSelectedModel(){ Description = "4. Highest Gear",ECUType = "EMS", ParametersID = "P1BBX", Selected = false, Unit = "H", Values ="",KeyName = "highestErrorAtAction",GroupName = "TimeParameter" },
                    new ParameterSelectedModel(){ Description = "5. PTO",ECUType = "EMS", ParametersID = "P1ATH", Selected = false, Unit = "H", Values ="",KeyName = "highestOutsideLimit",GroupName = "TimeParameter" },
                    new ParameterSelectedModel(){ Description = "6. Total",ECUType = "EMS", ParametersID = "P1BB0", Selected = false, Unit = "H", Values ="",KeyName = "latestActionDuration",GroupName = "TimeParameter" }
             };

             // Six fuel rows in litres, built the same way as the time rows.
             FuelList = new List<ParameterSelectedModel>
             {
                    new ParameterSelectedModel(){ Description = "1. Moving /Drive",ECUType = "EMS",ParametersID = "P1ASU", Selected = false, Unit = "L",Values = "",KeyName = "",GroupName =  "FuelParameter"},
                    new ParameterSelectedModel(){ Description = "2. Cruise Control",ECUType = "EMS",ParametersID = "P1ASQ", Selected = false, Unit = "L", Values ="",KeyName = "highestErrorAtAction",GroupName = "FuelParameter"},
                    new ParameterSelectedModel(){ Description = "3. Idle",ECUType = "EMS",ParametersID = "P1FTW", Selected = false, Unit = "L", Values ="",KeyName = "highestOutsideLimit", GroupName = "FuelParameter"},
                    new ParameterSelectedModel(){ Description = "4. Highest Gear",ECUType = "EMS",ParametersID = "P1BBW", Selected = false, Unit = "L", Values ="",KeyName = "latestActionDuration",GroupName = "FuelParameter"},
                    new ParameterSelectedModel(){ Description = "5. PTO",ECUType = "EMS",ParametersID = "P1ASX", Selected = false, Unit = "L", Values ="",KeyName = "latestDurationOutsideLimit",GroupName = "FuelParameter"},
                    new ParameterSelectedModel(){ Description = "6. Total",ECUType = "EMS",ParametersID = "P1BBY", Selected = false, Unit = "L", Values ="",KeyName = "totalNumberOfActions",GroupName = "FuelParameter"},
             };

             // Four distance rows in kilometres. That brings the three lists to 6 + 6 + 4 = 16
             // rows.
             DistanceList = new List<ParameterSelectedModel>
             {
                    new ParameterSelectedModel(){ Description = "1. Movinge / Drive",ECUType = "EMS",ParametersID = "P1AST", Selected = false, Unit = "Km", Values ="", KeyName = "highestErrorAtAction",GroupName = "DistanceParameter"},
                    new ParameterSelectedModel(){ Description = "2. Cruise Control",ECUType = "EMS",ParametersID = "P1ASP", Selected = false, Unit = "Km",Values= "", KeyName = "highestErrorAtAction",GroupName = "DistanceParameter"},
                    new ParameterSelectedModel(){ Description = "3. Highest Gear",ECUType = "EMS",ParametersID = "P1BBV", Selected = false, Unit = "Km", Values ="", KeyName = "highestOutsideLimit",GroupName = "DistanceParameter"},
                    new ParameterSelectedModel(){ Description = "4. Total",ECUType = "EMS",ParametersID = "P1AS8", Selected = false, Unit = "Km", Values ="", KeyName = "latestActionDuration",GroupName = "DistanceParameter"},
             };
             // The flat list gets copies rather than the same objects. Later value updates
             // therefore change only AllParameterList rows, not the rows in TimeList, FuelList or
             // DistanceList.
             AllParameterList = new List<ParameterSelectedModel>();
             foreach (var data in TimeList)
             {
                 // Copies each property one by one, including NodeType, which the initializers
                 // above never set, so it keeps its default. A property added to
                 // ParameterSelectedModel later is not copied unless it is added to all three
                 // loops.
                 AllParameterList.Add(new ParameterSelectedModel {  Description = data.Description,ECUType = data.ECUType, GroupName = data.GroupName, KeyName = data.KeyName, NodeType = data.NodeType, ParametersID = data.ParametersID, Selected = data.Selected, Unit = data.Unit, Values = data.Values });

             }
             foreach (var data in FuelList)
             {
                 AllParameterList.Add(new ParameterSelectedModel { Description = data.Description, ECUType = data.ECUType, GroupName = data.GroupName, KeyName = data.KeyName, NodeType = data.NodeType, ParametersID = data.ParametersID, Selected = data.Selected, Unit = data.Unit, Values = data.Values });

             }
             foreach (var data in DistanceList)
             {
                 AllParameterList.Add(new ParameterSelectedModel { Description = data.Description, ECUType = data.ECUType, GroupName = data.GroupName, KeyName = data.KeyName, NodeType = data.NodeType, ParametersID = data.ParametersID, Selected = data.Selected, Unit = data.Unit, Values = data.Values });

             }
            // Always gets the 16-row flat list in time, fuel, distance order. That order is kept
            // in the parameter ID list sent for the EMS node.
            StartLiveParameter(AllParameterList);
        }

        /// <summary>
        /// Groups the rows by ECU type and maps each known type to one node of physicalProduct. It
        /// adds each node's parameter IDs to Para and then starts the monitoring task.
        /// </summary>
        public void StartLiveParameter(List<ParameterSelectedModel> paraModels)
        {
            try
            {
                // Set before any work so the page shows progress. Every exit path below sets
                // Working back to false: the catch here, the fault continuation, the response
                // handler and the error callback.
                Working = true;
                WorkingStatusText = "Test in proccess";
                // Rows are grouped only by ECUType. With the current lists there is one group,
                // "EMS", holding all 16 IDs in list order.
                foreach (var group in paraModels
                    .GroupBy(u => u.ECUType)
                    .Select(grp => new {GroupID = grp.Key, ParameterList = grp.ToList()})
                    .ToList())
                {
                    // Only four ECU type strings are recognised. A row with any other ECUType is
                    // silently left out of Para and is never monitored.
                    if (group.GroupID == "EMS")
                    {
                        var para = new List<string>();
                        foreach (var data in group.ParameterList)
                        {
                            para.Add(data.ParametersID);
                        }

                        // First throws if physicalProduct has no node with this ID, and the catch
                        // below shows that as an alert. Dictionary.Add throws on a key that is
                        // already present, so a second call on the same page instance fails here
                        // for an ECU type already in Para.
                        Para.Add(
                            physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(1.1.0)")),
                            para);
                    }
                    else if (group.GroupID == "IECU")
                    {
                        var para = new List<string>();
                        foreach (var data in group.ParameterList)
                        {
                            para.Add(data.ParametersID);
                        }
                        Para.Add(
                            physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(6.2.0)")),
                            para);
                    }
                    else if (group.GroupID == "ACM")
                    {
                        var para = new List<string>();
                        foreach (var data in group.ParameterList)
                        {
                            para.Add(data.ParametersID);
                        }
                        Para.Add(
                            physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(2.1.0)")),
                            para);
                    }
                    else if (group.GroupID == "TGW2")
                    {
                        var para = new List<string>();
                        foreach (var data in group.ParameterList)
                        {
                            para.Add(data.ParametersID);
                        }
                        Para.Add(
                            physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(12.1.0)")),
                            para);
                    }
                }
                // StartRoutine is not awaited; the page continues while it runs. The continuation
                // runs only if the task itself faults. Errors reported through the observable's
                // error callback, or thrown while handling a response, do not reach it.
                StartRoutine().ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                {
                    Working = false;
                    // GetBaseException unwraps the AggregateException so the alert shows the inner
                    // message and stack trace. BeginInvokeOnMainThread is needed because
                    // continuations run on a pool thread.
                    DisplayAlert("Error", t.Exception.GetBaseException().Message + t.Exception.GetBaseException().StackTrace, "Ok");
                }), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                // Reached when building Para fails, for example a missing node or a duplicate key.
                // Monitoring has not started in that case.
                Working = false;
                DisplayAlert("Error", e.Message + e.StackTrace, "Ok");
            }
        }

        /// <summary>
        /// Collects one "code - value" text for every monitoring value in every response.
        /// StartRoutine replaces it at the start of each run, and it is only appended to on the
        /// main thread.
        /// </summary>
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Makes sure FinalGroupedParameterList and Stop run only for the first response handled,
        /// even if later responses are already queued. It is never reset, so a second run on the
        /// same page would not trigger them again.
        /// </summary>
        bool IsFirstTime = true;
        /// <summary>
        /// Keyed by product node, with the parameter IDs to read from that node. StartLiveParameter
        /// fills it and it is passed to ParameterMonitoringOperation, so it must be complete before
        /// StartRoutine runs.
        /// </summary>
        Dictionary<Node, List<string>> Para = new Dictionary<Node, List<string>>();
     
        private List<ParameterSelectedModel> timeList;
        private List<ParameterSelectedModel> fuelList;
        private List<ParameterSelectedModel> distanceList;
        private List<ParameterSelectedModel> allTemperatureParameterList;

        /// <summary>
        /// Runs the setup on a pool thread and returns once Start has been called. Responses arrive
        /// later through the subscription callbacks.
        /// </summary>
        private Task StartRoutine()
        {
            return Task.Run(() =>
            {
                // Replaced here, on the pool thread, before any response can be handled, so each
                // run collects its own texts.
                Parameters = new List<string>();
                // The operation receives the complete Para map and the value 5 as a uint. The Guid
                // argument is the all-zero default.
                parameterMonitoring = new ParameterMonitoring(this.activityScheduler, "AB000001", Log, new ParameterMonitoringOperation(Para, (uint)5), default(Guid));

                var signal = new ManualResetEvent(false);
                var listOfResponses = new List<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse>();
                Exception error = null;
                var isCompleted = false;

                // onNext handles each response, onError records the failure, and onCompleted marks
                // the end. Only ParameterMonitoringResponse values update the page.
                parameterMonitoring.Observable.Subscribe(response =>
                {
                    try
                    {
                        // Responses of other types are not processed by the page, but they still
                        // reach listOfResponses below.
                        var parameterResponse = response as ParameterMonitoringResponse;
                        if (parameterResponse != null)
                        {

                            // Row values and Parameters are changed only on the main thread, so UI
                            // bindings see them there. The exception handling inside covers only
                            // this block.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    // Adds an entry for every monitoring value in the response,
                                    // including any beyond the sixteenth, using ValueToString with
                                    // empty description and key name.
                                    Parameters.AddRange(parameterResponse.MonitoringValues
                                        .Select(x => x.Key.ParameterCode + " - " + LiveParameterItem.ValueToString(x.Value.Value, "", "")));
                                    // Only the first AllParameterList.Count values (16) are
                                    // applied, taken in reverse. If a code appears twice among
                                    // them, the earlier entry is handled last and its value wins.
                                    // For example, with entries 3 and 9 for the same code, entry 9
                                    // is written first and then overwritten by entry 3.
                                    foreach (var seItem in parameterResponse.MonitoringValues.Take(AllParameterList.Count).Reverse())
                                    {
                                        // ParametersID values are unique in AllParameterList, so
                                        // this matches at most one row. A code that matches no row
                                        // leaves the loop below empty.
                                        var find = AllParameterList.Where(x => x.ParametersID == seItem.Key.ParameterCode);
                                        if (find != null)
                                        {
                                            // Each branch below performs the same steps for its
                                            // ID. A row whose ID has no branch keeps its previous
                                            // Values, so a newly added parameter needs a branch of
                                            // its own.
                                            foreach (var item in find)
                                            {
                                                // Values is first set to the raw ValueToString text
                                                // using the row's description and key name. That
                                                // text is then parsed and rewritten.
                                                if (item.ParametersID == "P1ASV")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    // ValueToString must yield an invariant-culture
                                                    // number such as "1234.5678"; anything else makes
                                                    // double.Parse throw; the catch below clears Working,
                                                    // shows the error and does the one-time grouping and
                                                    // stop, and the remaining rows of that response are
                                                    // skipped.
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    // The "0.00" format rounds to two decimals, so
                                                    // "1234.5678" becomes "1234.57". It uses the current
                                                    // culture, so the decimal separator may be a comma
                                                    // even though parsing used the invariant culture.
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1ASR")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1ATE")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1BBX")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1ATH")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1BB0")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1ASU")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1ASQ")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1FTW")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1BBW")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1ASX")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1BBY")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1AST")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1ASP")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1BBV")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                                else if (item.ParametersID == "P1AS8")
                                                {
                                                    var result = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                    double myDouble = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                    item.Values = string.Format("{0:0.00}", myDouble);
                                                }
                                            }

                                        }
                                    }
                                    // Cleared after every handled response. Responses that arrive
                                    // after Stop still update rows and Parameters.
                                    Working = false;
                                    // The first response ends the run, whether its rows were
                                    // updated or not.
                                    if (IsFirstTime)
                                    {
                                        IsFirstTime = false;
                                        FinalGroupedParameterList();
                                        // Stop comes after FinalGroupedParameterList, so the
                                        // grouping already sees the updated row values.
                                        parameterMonitoring.Stop();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Reached when ValueToString or parsing throws for a row. The
                                    // rows after it in this response keep their earlier Values.
                                    Working = false;
                                    if (IsFirstTime)
                                    {
                                        IsFirstTime = false;
                                        FinalGroupedParameterList();
                                        parameterMonitoring.Stop();
                                    }
                                    // Only the message is shown here. The task continuation shows
                                    // the stack trace too, but that path does not apply to this
                                    // handler.
                                    DisplayAlert("Error", e.Message, "Ok");
                                }
                            });
                        }
                        // Add the result to the collection-
                        listOfResponses.Add(response);
                    }
                    catch (Exception ex)
                    {
                    }
                }, x =>
                    {
                        // Runs on the monitoring callback thread, so Working is changed off the
                        // main thread on this path. No alert is shown; the exception is only
                        // stored in error.
                        signal.Set();
                        Working = false;
                        error = x;
                    }, () =>
                    {
                        // Completion only signals and marks the run finished. It does not change
                        // Working or the rows.
                        signal.Set();
                        isCompleted = true;
                    });
                // Called after Subscribe so the handlers are already attached when monitoring
                // begins producing responses.
                parameterMonitoring.Start();
            });
        }
    }
}
