/*
 * Builds a fixed set of sixteen EMS readings in three groups (six time values in H, six fuel
 * values in L and four distance values in Km), copies them into one flat list, and reads them from
 * the vehicle once when the page is created. The constructor calls InitializeParameterList, which
 * calls StartLiveParameter. That method maps each ECU type to a product node in Para and then runs
 * StartRoutine on a background task. StartRoutine subscribes to a ParameterMonitoring stream. The
 * first ParameterMonitoringResponse is applied on the main thread: values are written into
 * AllParameterList, FinalGroupedParameterList is called and monitoring is stopped. IsFirstTime,
 * Para, Parameters and AllParameterList are the state shared across these steps.
 */
using Acr.UserDialogs;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.LifeOfVehicle_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LifeOfVehicle_OBDII_Page : BasePage
    {
        /// <summary>
        /// Scheduler passed in through the constructor; StartRoutine hands it to
        /// ParameterMonitoring, so it must be set before InitializeParameterList runs.
        /// </summary>
        IActivityScheduler activityScheduler;
        double timeListHeight, fuelListHeight, distanceListHeight;
        private List<ParameterSelectedModel> timeList;
        private List<ParameterSelectedModel> fuelList;
        private List<ParameterSelectedModel> distanceList;

        /// <summary>
        /// Holds one "code - value" text line for each monitored value of each response received.
        /// It is created again in StartRoutine and only appended to after that, so several
        /// responses add up in it.
        /// </summary>
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Makes sure FinalGroupedParameterList and parameterMonitoring.Stop run only for the first
        /// response that is handled, whether that response succeeds or fails. It is read and set
        /// only inside main-thread callbacks, so the check and the set cannot interleave.
        /// </summary>
        private bool IsFirstTime = true;
        /// <summary>
        /// Created inside StartRoutine. The response callback uses it to stop monitoring after the
        /// first response, so it must be assigned before Start is called.
        /// </summary>
        ParameterMonitoring parameterMonitoring;
        /// <summary>
        /// Maps each target ECU node to the parameter IDs requested from it. StartLiveParameter
        /// fills it and StartRoutine passes it to ParameterMonitoringOperation. It is never
        /// cleared, so each node can be added only once for each page instance.
        /// </summary>
        private Dictionary<Node, List<string>> Para = new Dictionary<Node, List<string>>();
        List<ParameterSelectedModel> allTemperatureParameterList;

        /// <summary>
        /// Passes the services, the two products and the user to BasePage. Then it builds the view,
        /// stores the scheduler and starts reading parameters. Any exception from these steps is
        /// caught and dropped, so the page is still constructed even if setup fails part way.
        /// </summary>
        public LifeOfVehicle_OBDII_Page(IActivityScheduler activityScheduler,IServiceFactory serviceFactory,Product vdaProduct,Product physicalProduct, User user) : base(serviceFactory, vdaProduct,user, physicalProduct)
        {
            try
            {
                // Runs before InitializeParameterList so the XAML-defined view exists before the
                // read starts.
                InitializeComponent();
                // Assigned before InitializeParameterList because that call goes on to start
                // monitoring, which reads this field.
                this.activityScheduler = activityScheduler;
                InitializeParameterList();
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Defines the readings and then starts the live read straight away. Each entry starts with
        /// Selected false and Values empty. ParametersID is the code requested from the ECU and
        /// matched against responses, and Unit is the unit label for the group. Every entry uses
        /// ECUType "EMS", so all sixteen IDs are requested from one node.
        /// </summary>
        public void InitializeParameterList()
        {
            // Time group, with six parameters in H. GroupName "TimeParameter" sets these entries
            // apart from the fuel and distance groups once they sit together in the flat list.
            TimeList = new List<ParameterSelectedModel>
                                                        {
                                                            new ParameterSelectedModel{Description = "1. Moving / Drive",ECUType = "EMS",ParametersID = "P1ASV",Selected = false,Unit = "H",Values = "",KeyName ="",GroupName = "TimeParameter"},
                                                            new ParameterSelectedModel{Description = "2. Cruise Control",ECUType = "EMS",ParametersID = "P1ASR",Selected = false,Unit = "H",Values = "",KeyName ="",GroupName = "TimeParameter"},
                                                            new ParameterSelectedModel{Description = "3. Idle (All)",ECUType = "EMS",ParametersID = "P1ATE",Selected = false,Unit = "H",Values = "",KeyName ="",GroupName = "TimeParameter"},
                                                            new ParameterSelectedModel{Description = "4. Highest Gear",ECUType = "EMS",ParametersID = "P1BBX",Selected = false,Unit = "H",Values = "",KeyName ="highestErrorAtAction",GroupName = "TimeParameter"},
                                                            new ParameterSelectedModel{Description = "5. PTO",ECUType = "EMS",ParametersID = "P1ATH",Selected = false,Unit = "H",Values = "",KeyName ="highestOutsideLimit",GroupName = "TimeParameter"},
                                                            new ParameterSelectedModel{Description = "6. Total",ECUType = "EMS",ParametersID = "P1BB0",Selected = false,Unit = "H",Values = "",KeyName ="latestActionDuration",GroupName = "TimeParameter"},
                                                        };
            // Fuel group, with six parameters in L. The order of the entries is their display
            // order, as the numbered descriptions show.
            FuelList = new List<ParameterSelectedModel>
                                                        {
                                                            new ParameterSelectedModel{Description = "1. Moving /Drive",ECUType = "EMS",ParametersID = "P1ASU",Selected = false,Unit = "L",Values = "",KeyName ="",GroupName = "FuelParameter"},
                                                            new ParameterSelectedModel{Description = "2. Cruise Control",ECUType = "EMS",ParametersID = "P1ASQ",Selected = false,Unit = "L",Values = "",KeyName ="highestErrorAtAction",GroupName = "FuelParameter"},
                                                            new ParameterSelectedModel{Description = "3. Idle",ECUType = "EMS",ParametersID = "P1FTW",Selected = false,Unit = "L",Values = "",KeyName ="highestOutsideLimit",GroupName = "FuelParameter"},
                                                            new ParameterSelectedModel{Description = "4. Highest Gear",ECUType = "EMS",ParametersID = "P1BBW",Selected = false,Unit = "L",Values = "",KeyName ="latestActionDuration",GroupName = "FuelParameter"},
                                                            new ParameterSelectedModel{Description = "5. PTO",ECUType = "EMS",ParametersID = "P1ASX",Selected = false,Unit = "L",Values = "",KeyName ="latestDurationOutsideLimit",GroupName = "FuelParameter"},
                                                            new ParameterSelectedModel{Description = "6. Total",ECUType = "EMS",ParametersID = "P1BBY",Selected = false,Unit = "L",Values = "",KeyName ="totalNumberOfActions",GroupName = "FuelParameter"},
                                                        };
            // Distance group, with four parameters in Km. Its first two entries share the same
            // KeyName, unlike the other groups.
            DistanceList = new List<ParameterSelectedModel>
                                                        {
                                                            new ParameterSelectedModel{Description = "1. Movinge / Drive",ECUType = "EMS",ParametersID = "P1AST",Selected = false,Unit = "Km",Values = "",KeyName ="highestErrorAtAction",GroupName = "DistanceParameter"},
                                                            new ParameterSelectedModel{Description = "2. Cruise Control",ECUType = "EMS",ParametersID = "P1ASP",Selected = false,Unit = "Km",Values = "",KeyName ="highestErrorAtAction",GroupName = "DistanceParameter"},
                                                            new ParameterSelectedModel{Description = "3. Highest Gear",ECUType = "EMS",ParametersID = "P1BBV",Selected = false,Unit = "Km",Values = "",KeyName ="highestOutsideLimit",GroupName = "DistanceParameter"},
                                                            new ParameterSelectedModel{Description = "4. Total",ECUType = "EMS",ParametersID = "P1AS8",Selected = false,Unit = "Km",Values = "",KeyName ="latestActionDuration",GroupName = "DistanceParameter"}
                                                        };

            // The flat list is built from new ParameterSelectedModel objects, not from the group
            // entries themselves. Live values written later therefore change only these copies,
            // and the TimeList, FuelList and DistanceList entries keep their initial empty Values.
            // The list ends with 6 + 6 + 4 = 16 entries in time, fuel, distance order.
            AllParameterList = new List<ParameterSelectedModel>();
            // Copies each field of every time entry, including NodeType, which the initializers
            // above never set.
            foreach (ParameterSelectedModel Tempparameter in TimeList)
            {
                AllParameterList.Add(new ParameterSelectedModel()
                {
                    Description = Tempparameter.Description,
                    ECUType = Tempparameter.ECUType,
                    GroupName = Tempparameter.GroupName,
                    KeyName = Tempparameter.KeyName,
                    NodeType = Tempparameter.NodeType,
                    ParametersID = Tempparameter.ParametersID,
                    Selected = Tempparameter.Selected,
                    Unit = Tempparameter.Unit,
                    Values = Tempparameter.Values
                }
                );
            }
            // Same field-by-field copy for the fuel entries, appended after the six time entries.
            foreach (ParameterSelectedModel Tempparameter in FuelList)
            {
                AllParameterList.Add(new ParameterSelectedModel()
                {
                    Description = Tempparameter.Description,
                    ECUType = Tempparameter.ECUType,
                    GroupName = Tempparameter.GroupName,
                    KeyName = Tempparameter.KeyName,
                    NodeType = Tempparameter.NodeType,
                    ParametersID = Tempparameter.ParametersID,
                    Selected = Tempparameter.Selected,
                    Unit = Tempparameter.Unit,
                    Values = Tempparameter.Values
                }
                );
            }
            // Same copy for the distance entries, which makes up the sixteen entries that the
            // response handler later searches by ParametersID.
            foreach (ParameterSelectedModel Tempparameter in DistanceList)
            {
                AllParameterList.Add(new ParameterSelectedModel()
                {
                    Description = Tempparameter.Description,
                    ECUType = Tempparameter.ECUType,
                    GroupName = Tempparameter.GroupName,
                    KeyName = Tempparameter.KeyName,
                    NodeType = Tempparameter.NodeType,
                    ParametersID = Tempparameter.ParametersID,
                    Selected = Tempparameter.Selected,
                    Unit = Tempparameter.Unit,
                    Values = Tempparameter.Values
                }
                );
            }
            // Starts the read with the flat list. The response handler then updates these same
            // objects, because it also searches AllParameterList.
            StartLiveParameter(AllParameterList);
        }


        /// <summary>
        /// Turns the parameter list into per-node ID lists in Para, then starts the background
        /// routine. A synchronous failure, such as a missing node or a duplicate Para key, is
        /// caught here. Working is reset and the message is shown together with the stack trace.
        /// </summary>
        public void StartLiveParameter(List<ParameterSelectedModel> paraModels)
        {
            try
            {
                // Sets the working state and the status text before any background work begins.
                // Every failure path below, and the first handled response, reset Working to
                // false.
                this.Working = true;
                WorkingStatusText = "Test in proccess";
                // Groups the models by ECUType. ListGrouping exposes the key as GroupID and the
                // members as ParameterList, which the loop reads. With the current list this gives
                // one group, "EMS", holding 16 models.
                List<ListGrouping<string, List<ParameterSelectedModel>>> groupedList = paraModels.GroupBy(u => u.ECUType)
               .Select(grp => new ListGrouping<string, List<ParameterSelectedModel>>(grp.Key, grp.ToList())).ToList();
                List<string> tempParaString;
                // Only EMS, IECU, ACM and TGW2 groups are mapped to a node. A group with any other
                // ECUType is skipped silently, and its parameters are never requested.
                foreach (ListGrouping<string, List<ParameterSelectedModel>> item in groupedList)
                {
                    // EMS parameters go to the node with ID "(1.1.0)". With the current list this
                    // is the only branch taken, and Para gets one entry holding all sixteen IDs in
                    // list order.
                    if (item.GroupID == "EMS")
                    {
                        tempParaString = new List<string>();
                        foreach (var para in item.ParameterList)
                        {
                            tempParaString.Add(para.ParametersID);
                        }
                        // First throws InvalidOperationException if the product has no node with
                        // this ID. Dictionary.Add throws ArgumentException if the node is already
                        // a key. Either exception ends up in the catch below.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(1.1.0)")), tempParaString);

                    }
                    else if (item.GroupID == "IECU")
                    {
                        tempParaString = new List<string>();
                        foreach (var para in item.ParameterList)
                        {
                            tempParaString.Add(para.ParametersID);
                        }
                        // IECU parameters are requested from the node "(6.2.0)". The same rule
                        // applies: the node must exist and must not already be in Para.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(6.2.0)")), tempParaString);

                    }
                    else if (item.GroupID == "ACM")
                    {
                        tempParaString = new List<string>();
                        foreach (var para in item.ParameterList)
                        {
                            tempParaString.Add(para.ParametersID);
                        }
                        // ACM parameters are requested from the node "(2.1.0)".
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(2.1.0)")), tempParaString);
                    }
                    else if (item.GroupID == "TGW2")
                    {
                        tempParaString = new List<string>();
                        foreach (var para in item.ParameterList)
                        {
                            tempParaString.Add(para.ParametersID);
                        }
                        // TGW2 parameters are requested from the node "(12.1.0)".
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(12.1.0)")), tempParaString);
                    }

                }
                // The continuation runs only if the Task.Run body itself throws, for example while
                // ParameterMonitoring is created or Start is called. It does not run for errors
                // reported through the subscription. t.Exception is an AggregateException, so
                // GetBaseException unwraps it to the underlying message. The alert is shown from
                // the main thread.
                this.StartRoutine().ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                {
                    this.Working = false;
                    DisplayAlert("Error", t.Exception.GetBaseException().Message, "Ok");
                }), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                this.Working = false;
                DisplayAlert("Error", ex.Message + ex.StackTrace, "Ok");
            }
        }

        /// <summary>
        /// Builds the monitoring job from Para on a thread-pool thread and subscribes three
        /// callbacks: one for each response, one for an error and one for completion. Then it
        /// starts the job. The returned task finishes as soon as Start returns, not when monitoring
        /// ends.
        /// </summary>
        private Task StartRoutine()
        {
            return Task.Run(() =>
            {
                // A new list is created for each routine run, and every handled response appends
                // its lines to it.
                Parameters = new List<string>();
                parameterMonitoring = new ParameterMonitoring(activityScheduler, "XW000002", App.Log, new ParameterMonitoringOperation(Para, 5));
                ManualResetEvent signal = new ManualResetEvent(false);

                List<IResponse> listOfResponses = new List<IResponse>();
                Exception error = null;
                bool isCompleted = false;
                // Subscribing before Start is called means the first response already has a
                // handler attached.
                parameterMonitoring.Observable.Subscribe(response =>
                {
                    try
                    {
                        // Responses of any other type skip the UI update but are still recorded in
                        // listOfResponses.
                        var parameterResponse = response as ParameterMonitoringResponse;

                        if (parameterResponse != null)
                        {
                            // All work on page state is posted to the main thread. This includes
                            // Parameters, the model Values, Working and the IsFirstTime check, so
                            // none of it runs on the monitoring thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    // Formats every returned value as "code - value", with an
                                    // empty description and key name passed to ValueToString.
                                    Parameters.AddRange(parameterResponse.MonitoringValues
                                                            .Select(x => x.Key.ParameterCode + " - " +
                                                                         LiveParameterItem.ValueToString(
                                                                             x.Value.Value, "", "")));
                                    // Looks at no more values than there are known parameters
                                    // (sixteen) and handles them in reverse order. If a code
                                    // appears twice, the earlier occurrence is written last and
                                    // wins. For example, P1ASV at positions 0 and 3 keeps the
                                    // value from position 0. Codes with no matching ParametersID
                                    // find no model and change nothing.
                                    foreach (var seItem in parameterResponse.MonitoringValues.Take(AllParameterList.Count).Reverse())
                                    {
                                        var obj = AllParameterList?.Where(x => x.ParametersID == seItem.Key.ParameterCode);
                                        if (obj != null)
                                        {
                                            foreach (var paraItem in obj)
                                            {
                                                // Each branch below does the same thing for its own
                                                // ID, and the sixteen IDs match the sixteen entries
                                                // exactly. ValueToString gets the entry's
                                                // description and key name. The text is parsed with
                                                // the invariant culture and written back with two
                                                // decimals, so "3.456" becomes "3.46" and "7"
                                                // becomes "7.00". Formatting uses the current
                                                // culture. A non-numeric result makes double.Parse
                                                // throw FormatException, which the catch below
                                                // handles.
                                                if (paraItem.ParametersID == "P1ASV")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1ASR")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1ATE")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1BBX")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1ATH")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1BB0")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1ASU")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1ASQ")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1FTW")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1BBW")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1ASX")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1BBY")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1AST")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1ASP")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1BBV")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                                else if (paraItem.ParametersID == "P1AS8")
                                                {
                                                    var jsonStr = JsonConvert.SerializeObject(seItem.Value.Value);
                                                    paraItem.Values = LiveParameterItem.ValueToString(seItem.Value.Value, paraItem.Description, paraItem.KeyName); var parsedValue = double.Parse(paraItem.Values, System.Globalization.CultureInfo.InvariantCulture); paraItem.Values = $"{parsedValue:0.00}";
                                                }
                                            }
                                        }
                                    }

                                    // The first response that reaches this point ends the busy
                                    // state, builds the grouped result and stops monitoring. This
                                    // makes the page a single read and not a continuous live view.
                                    // Responses that were already posted still update values
                                    // afterwards, but do not trigger FinalGroupedParameterList
                                    // again.
                                    Working = false;
                                    if (IsFirstTime)
                                    {
                                        IsFirstTime = false;
                                        FinalGroupedParameterList();
                                        parameterMonitoring.Stop();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // If the first response fails while values are being applied,
                                    // the page still finalizes with whatever values were written
                                    // so far, stops monitoring and shows the error. A failure in
                                    // any later response only resets Working, and no alert is
                                    // shown.
                                    Working = false;
                                    if (IsFirstTime)
                                    {
                                        IsFirstTime = false;
                                        FinalGroupedParameterList();
                                        parameterMonitoring.Stop();
                                        DisplayAlert("Error", ex.Message, "Ok");
                                    }
                                }
                            });
                        }

                        listOfResponses.Add(response);
                    }
                    catch (Exception ex)
                    {
                    }
                },
                    x =>
                    {
                        // Error path of the stream. It is called on the monitoring side and not on
                        // the main thread, so only the alert is posted to the main thread. No
                        // values are finalized on this path.
                        signal.Set();
                        Working = false;
                        error = x;
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", x.Message, "Ok"));
                    },
                    () =>
                    {
                        // Completion path. It only records that the stream has ended, and none of
                        // the page values are changed.
                        signal.Set();
                        isCompleted = true;
                    });
                // Called after the subscription is set up. Once it returns, the task completes,
                // and the outcome is known only through the callbacks above.
                parameterMonitoring.Start();
            });
        }
    }
}
