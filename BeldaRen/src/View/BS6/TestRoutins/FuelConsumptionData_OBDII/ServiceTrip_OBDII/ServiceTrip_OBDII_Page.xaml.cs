/*
 * Reads fuel, time and distance counters from the EMS node of the connected product and shows each
 * as a two-decimal value. The constructor builds three fixed parameter groups and copies them into
 * one combined list. It then groups the IDs by ECU into the node-to-IDs map and starts a parameter
 * monitoring on a thread-pool task. Responses are applied to the combined list on the main thread.
 * The first response that reaches the main thread, whether it succeeds or fails, triggers the
 * final grouping and stops the monitoring.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.ServiceTrip_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceTrip_OBDII_Page : BasePage
    {
        /// <summary>
        /// Scheduler handed to ParameterMonitoring in StartRoutine; it is assigned in the
        /// constructor before monitoring starts.
        /// </summary>
        IActivityScheduler activityScheduler;

        double timeListHeight;
        double fuelListHeight;
        double distanceListHeight;

        Models.Routine routine;
        bool BackValue;
        IRoutineExecutor routineExecutor;

        Node node;
        ParameterMonitoring parameterMonitoring;
        /// <summary>
        /// Guards the one-time step: the first response handled on the main thread sets this to
        /// false, calls FinalGroupedParameterList and stops the monitoring; later responses only
        /// update values.
        /// </summary>
        bool IsFirstTime = true;
        /// <summary>
        /// Map from ECU node to the parameter IDs to monitor on it, filled by StartLiveParameter
        /// and read by StartRoutine. Each node can appear only once as a key, so filling it a
        /// second time on the same page makes Add throw.
        /// </summary>
        Dictionary<Node, List<string>> Para = new Dictionary<Node, List<string>>();
        List<ParameterSelectedModel> timeList;
        List<ParameterSelectedModel> fuelList;
        List<ParameterSelectedModel> distanceList;
        List<ParameterSelectedModel> allTemperatureParameterList;
        public List<string> _parameter { get; set; }
        /// <summary>
        /// Replaced with a new empty list when StartRoutine runs, then grows by one "code - value"
        /// line per monitored value in every response; it is never trimmed.
        /// </summary>
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Page for Display reading form selected ECUs
        /// </summary>
        /// <param name="activityScheduler"></param>
        /// <param name="serviceFactory"></param>
        /// <param name="vdaProduct"></param>
        /// <param name="physicalProduct"></param>
        /// <param name="user"></param>
        public ServiceTrip_OBDII_Page(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                // Must be set before InitializeParameterList, because that call starts the
                // monitoring, which passes this scheduler to ParameterMonitoring.
                this.activityScheduler = activityScheduler;
                InitializeParameterList();
            }
            catch (Exception ex)
            {

            }
        }
        public void InitializeParameterList()
        {
            // Six time counters in hours, all on EMS, none selected and with empty Values until a
            // response fills them; KeyName is passed to ValueToString together with Description
            // when a value is formatted.
            TimeList = new List<ParameterSelectedModel>()
            {
                new ParameterSelectedModel(){Description = "1. Moving / Drive", ECUType = "EMS", ParametersID = "P1UQU",Selected = false,Unit= "H",Values="",KeyName="",GroupName="TimeParameter"},
                new ParameterSelectedModel(){Description = "2. Cruise Control", ECUType = "EMS", ParametersID = "P1UPQ",Selected = false,Unit= "H",Values="",KeyName="",GroupName="TimeParameter"},
                new ParameterSelectedModel(){Description = "3. Idle (All)", ECUType = "EMS", ParametersID = "P1UQV",Selected = false,Unit= "H",Values="",KeyName="IDLE_TIME",GroupName="TimeParameter"},
                new ParameterSelectedModel(){Description = "4. Highest Gear", ECUType = "EMS", ParametersID = "P1URA",Selected = false,Unit= "H",Values="",KeyName="highestErrorAtAction",GroupName="TimeParameter"},
                new ParameterSelectedModel(){Description = "5. PTO", ECUType = "EMS", ParametersID = "P1UQ0",Selected = false,Unit= "H",Values="",KeyName="highestOutsideLimit",GroupName="TimeParameter"},
                new ParameterSelectedModel(){Description = "6. Total", ECUType = "EMS", ParametersID = "P1FQ2",Selected = false,Unit= "H",Values="",KeyName="latestActionDuration",GroupName="TimeParameter"},
            };
            // Six fuel counters in litres, built the same way as the time group but with GroupName
            // FuelParameter.
            FuelList = new List<ParameterSelectedModel>()
                    {
                        new ParameterSelectedModel(){Description = "1. Moving /Drive", ECUType = "EMS", ParametersID = "P1LTL",Selected = false,Unit= "L",Values="",KeyName="",GroupName="FuelParameter"},
                        new ParameterSelectedModel(){Description = "2. Cruise Control", ECUType = "EMS", ParametersID = "P1FSU",Selected = false,Unit= "L",Values="",KeyName="highestErrorAtAction",GroupName="FuelParameter"},
                        new ParameterSelectedModel(){Description = "3. Idle", ECUType = "EMS", ParametersID = "P1FQ5",Selected = false,Unit= "L",Values="",KeyName="highestOutsideLimit",GroupName="FuelParameter"},
                        new ParameterSelectedModel(){Description = "4. Highest Gear", ECUType = "EMS", ParametersID = "P1FSX",Selected = false,Unit= "L",Values="",KeyName="latestActionDuration",GroupName="FuelParameter"},
                        new ParameterSelectedModel(){Description = "5. PTO", ECUType = "EMS", ParametersID = "P1FQ4",Selected = false,Unit= "L",Values="",KeyName="latestDurationOutsideLimit",GroupName="FuelParameter"},
                        new ParameterSelectedModel(){Description = "6. Total", ECUType = "EMS", ParametersID = "P1FTQ",Selected = false,Unit= "L",Values="",KeyName="totalNumberOfActions",GroupName="FuelParameter"},
                    };
            // Three distance counters in kilometres; together with the other groups this gives 6 +
            // 6 + 3 = 15 items in the combined list.
            DistanceList = new List<ParameterSelectedModel>()
                    {
                        new ParameterSelectedModel(){Description = "1. Cruise Control", ECUType = "EMS", ParametersID = "P1FRD",Selected = false,Unit= "Km",Values="",KeyName="highestErrorAtAction",GroupName="DistanceParameter"},
                        new ParameterSelectedModel(){Description = "2. Highest Gear", ECUType = "EMS", ParametersID = "P1FSV",Selected = false,Unit= "Km",Values="",KeyName="highestOutsideLimit",GroupName="DistanceParameter"},
                        new ParameterSelectedModel(){Description = "3. Total", ECUType = "EMS", ParametersID = "P1FTX",Selected = false,Unit= "Km",Values="",KeyName="latestActionDuration",GroupName="DistanceParameter"},
                    };
            // The combined list holds new objects copied field by field, so values written to
            // these items later do not change the items in TimeList, FuelList or DistanceList.
            AllParameterList = new List<ParameterSelectedModel>();
            foreach (var item in TimeList)
            {
                AllParameterList.Add(new ParameterSelectedModel { Description = item.Description, ECUType = item.ECUType, GroupName = item.GroupName, KeyName = item.KeyName, NodeType = item.NodeType, ParametersID = item.ParametersID, Selected = item.Selected, Unit = item.Unit, Values = item.Values });
            }
            foreach (var item in FuelList)
            {
                AllParameterList.Add(new ParameterSelectedModel { Description = item.Description, ECUType = item.ECUType, GroupName = item.GroupName, KeyName = item.KeyName, NodeType = item.NodeType, ParametersID = item.ParametersID, Selected = item.Selected, Unit = item.Unit, Values = item.Values });
            }
            foreach (var item in DistanceList)
            {
                AllParameterList.Add(new ParameterSelectedModel { Description = item.Description, ECUType = item.ECUType, GroupName = item.GroupName, KeyName = item.KeyName, NodeType = item.NodeType, ParametersID = item.ParametersID, Selected = item.Selected, Unit = item.Unit, Values = item.Values });
            }
            // Monitoring starts as soon as the page is constructed, not when it appears; the whole
            // combined list is requested.
            this.StartLiveParameter(AllParameterList);
        }
        public void StartLiveParameter(List<ParameterSelectedModel> paraModels)
        {
            try
            {
                // Working stays true until the first response or an error is handled on the main
                // thread.
                Working = true;
                WorkingStatusText = "Test in proccess";
                List<string> parameterList;
                // One group per distinct ECUType. Only EMS, IECU, ACM and TGW2 map to a node, and
                // items with any other type are not monitored. With the lists from
                // InitializeParameterList every item is EMS, so only the EMS branch runs and Para
                // gets a single entry with all 15 IDs.
                foreach (var item in paraModels.GroupBy(u => u.ECUType).Select(grp => new { GroupID = grp.Key, ParameterList = grp.ToList() }).ToList())
                {
                    if (item.GroupID == "EMS")
                    {
                        parameterList = new List<string>();
                        foreach (var id in item.ParameterList)
                        {
                            parameterList.Add(id.ParametersID);
                        }
                        // First throws InvalidOperationException when the product has no node with
                        // this ID, and Add throws ArgumentException when the node is already a
                        // key. Both exceptions end in the catch below, which clears Working and
                        // shows the message.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(1.1.0)")), parameterList);
                    }
                    else if (item.GroupID == "IECU")
                    {
                        parameterList = new List<string>();
                        foreach (var id in item.ParameterList)
                        {
                            parameterList.Add(id.ParametersID);
                        }
                        // Same pattern as the EMS branch, keyed to the node whose NodeId.Id
                        // matches this fixed string.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(6.2.0)")), parameterList);
                    }
                    else if (item.GroupID == "ACM")
                    {
                        parameterList = new List<string>();
                        foreach (var id in item.ParameterList)
                        {
                            parameterList.Add(id.ParametersID);
                        }
                        // Same pattern again; the parameter IDs keep the order in which they
                        // appear in the group.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(2.1.0)")), parameterList);
                    }
                    else if (item.GroupID == "TGW2")
                    {
                        parameterList = new List<string>();
                        foreach (var id in item.ParameterList)
                        {
                            parameterList.Add(id.ParametersID);
                        }
                        // Last ECU mapping; each branch builds a fresh list, so the groups never
                        // share a list instance.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(12.1.0)")), parameterList);
                    }
                }
                // This method returns before any value has been read; a failure inside the Task
                // returned by StartRoutine is shown by the continuation.
                this.StartRoutine().ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                {
                    // Runs only when the task faulted, so t.Exception is set; the innermost
                    // exception's message and stack trace are shown on the main thread.
                    Working = false;
                    DisplayAlert("Error", t.Exception.GetBaseException().Message + t.Exception.GetBaseException().StackTrace, "Ok");
                }), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                // Reached only for failures before the task is started, such as a missing node or
                // a duplicate key in Para.
                Working = false;
                DisplayAlert("Error", ex.Message + ex.StackTrace, "Ok");
            }
        }
        /// <summary>
        /// Returns without waiting for the monitoring to produce anything, and the caller does not
        /// await the task. An exception thrown inside Task.Run therefore never reaches the catch in
        /// StartLiveParameter; the caller's continuation shows it.
        /// </summary>
        private Task StartRoutine()
        {
            // The setup and Start run on a thread-pool thread. Any work that touches page state is
            // sent back to the main thread from the callbacks.
            return Task.Run(() =>
            {
                Parameters = new List<string>();
                // The operation is built from Para, so Para must be complete before this runs;
                // StartLiveParameter fills it before calling StartRoutine.
                this.parameterMonitoring = new ParameterMonitoring(activityScheduler, "XW000002", App.Log,
                    new ParameterMonitoringOperation(Para, 5u), Guid.Empty);

                // The signal, the response list, the error and the completion flag are local to
                // this run. Only the three Subscribe callbacks write them.
                var signal = new System.Threading.ManualResetEvent(false);
                var listOfResponses = new List<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse>();
                Exception error = null;
                bool isCompleted = false;

                // Subscribes with a value handler, an error handler and a completion handler
                // before Start is called, so the handlers are attached when the first response
                // arrives.
                parameterMonitoring.Observable.Subscribe(
                   response =>
                   {
                       try
                       {
                           // Responses of any other type skip the UI update but are still added to
                           // listOfResponses below.
                           var parameterResponse = response as ParameterMonitoringResponse;
                           if (parameterResponse != null)
                           {
                               // The update is queued on the main thread, so this callback returns
                               // at once. Every change to the combined list and to Working happens
                               // on the main thread.
                               Device.BeginInvokeOnMainThread(() =>
                               {
                                   try
                                   {
                                       // Records every monitored value of this response, with
                                       // empty description and key name passed to ValueToString,
                                       // regardless of how many values there are.
                                       Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + LiveParameterItem.ValueToString(x.Value.Value, "", "")));
                                       // Only the first 15 values (the size of the combined list)
                                       // are applied, in reverse order. If the same code appears
                                       // twice among them, the earlier entry is applied last and
                                       // its value remains.
                                       foreach (var seItem in parameterResponse.MonitoringValues.Take(AllParameterList.Count).Reverse())
                                       {
                                           // Where yields every item with a matching ID, possibly
                                           // none, so a value with an unknown code changes
                                           // nothing.
                                           var table = AllParameterList.Where(x => x.ParametersID == seItem.Key.ParameterCode);
                                           if (table != null)
                                           {
                                               foreach (var item in table)
                                               {
                                                   // The branches cover all 15 IDs defined in
                                                   // InitializeParameterList, and each one does the
                                                   // same steps: it formats the raw value with the
                                                   // item's description and key name, parses it and
                                                   // rewrites it with two decimals.
                                                   if (item.ParametersID == "P1UQU")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value,item.Description,item.KeyName);
                                                       // The text from ValueToString must parse as an
                                                       // invariant-culture number, for example "12.5". If
                                                       // it cannot be parsed, the exception is handled by
                                                       // the catch below. The rest of this response is then
                                                       // skipped, and the catch clears Working and stops
                                                       // monitoring.
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       // Rounds to two decimals using the current culture.
                                                       // For example, ValueToString returning "3.456"
                                                       // parses to 3.456 and is stored as "3.46" where the
                                                       // decimal separator is a point; "7" becomes "7.00".
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1UPQ")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       // Same steps as the first branch. A parse failure
                                                       // here, or in any later branch, also ends in the
                                                       // catch below.
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1UQV")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1URA")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       // Same formatting steps as the first branch.
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1UQ0")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FQ2")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1LTL")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       // First fuel item; it uses the same formatting as
                                                       // the time items.
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value,item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FSU")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FQ5")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description, item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FSX")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FQ4")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FTQ")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       // Last fuel item; the same formatting steps apply.
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FRD")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       // First distance item, with the same formatting.
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value,item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FSV")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                                   else if (item.ParametersID == "P1FTX")
                                                   {
                                                       var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                       // Last of the 15 IDs.
                                                       item.Values = LiveParameterItem.ValueToString(seItem.Value.Value, item.Description,item.KeyName);
                                                       var parsedValue = double.Parse(item.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                       item.Values = string.Format("{0:0.00}", parsedValue);
                                                   }
                                               }
                                           }
                                       }
                                       // Working is cleared after every successful response, not
                                       // only the first.
                                       Working = false;
                                       if (IsFirstTime)
                                       {
                                           IsFirstTime = false;
                                           // Runs once, after the first response's values are
                                           // written, so the grouping sees the values from that
                                           // response. Stopping right after it means the page
                                           // normally shows one reading.
                                           FinalGroupedParameterList();
                                           parameterMonitoring.Stop();
                                       }
                                   }
                                   catch (Exception ex)
                                   {
                                       // A failure while applying a response still runs the
                                       // one-time grouping and stop, so the page ends in the same
                                       // state as after a good response. The only difference is
                                       // the alert.
                                       Working = false;
                                       if (IsFirstTime)
                                       {
                                           IsFirstTime = false;
                                           FinalGroupedParameterList();
                                           parameterMonitoring.Stop();
                                       }
                                       DisplayAlert("Error", ex.Message, "Ok");
                                   }
                               });
                           }
                           // Runs for every response, whatever its type, while the UI update may
                           // still be queued.
                           listOfResponses.Add(response);
                       }
                       catch (Exception ex)
                       {

                       }
                   },
                   x => { signal.Set(); error = x; Device.BeginInvokeOnMainThread(() => { Working = false; DisplayAlert("Error", x.Message, "Ok"); }); },
                    () => { signal.Set(); isCompleted = true; });
                // Start comes after Subscribe. If Start throws, the exception faults the returned
                // task, and the continuation in StartLiveParameter reports it.
                this.parameterMonitoring.Start();
            });

        }
    }
}
