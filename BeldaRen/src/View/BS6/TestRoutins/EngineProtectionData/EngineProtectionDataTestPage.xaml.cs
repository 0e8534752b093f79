/*
 * Builds a page that reads engine protection records for coolant temperature, oil pressure and oil
 * temperature from a product's ECUs. The constructor loads the XAML and shows the oil temperature
 * controls only when App.Bs is "BS6". It then calls InitializeParameterList, which fills three
 * fixed display lists plus a combined copy and passes the copy to StartLiveParameter.
 * StartLiveParameter groups the requests by ECU type, stores the parameter IDs for each physical
 * node in the Para dictionary, and then calls StartRoutine. The whole chain runs from the
 * constructor, so the request is prepared as soon as the page is created.
 */
namespace BeldaRen.View.BS6.TestRoutins.EngineProtectionData
{
    using BeldaRen.View.BS6.LiveParameter;
    using BeldaRen.Views;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
    using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
    using Torronix.Apis.Security.Users;
    using Xamarin.Forms;

    /// <summary>
    /// Engine Protection Data Test Page
    /// </summary>
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EngineProtectionDataTestPage : BasePage
    {
        #region PrivateFields


        /// <summary>
        /// Activity Scheduler
        /// </summary>
        private IActivityScheduler activityScheduler;


        double coolantListHeight;
        double OilPressListHeight;
        double OilTempListHeight;


        ParameterMonitoring parameterMonitoring;

        private List<ParameterSelectedModel> coolantTemperatureParameterList;

        private List<ParameterSelectedModel> oilPressureParameterList;

        private List<ParameterSelectedModel> oilTemperatureParameterList;

        private List<ParameterSelectedModel> allTemperatureParameterList;
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public List<string> Parameters { get; set; }
        #endregion

        private bool IsFirstTime = true;
        /// <summary>
        /// Maps each physical ECU node to the parameter IDs requested from it. StartLiveParameter
        /// fills it with Add, so each node can be entered only once per page instance, and a second
        /// entry for the same node throws.
        /// </summary>
        Dictionary<Node, List<string>> Para = new Dictionary<Node, List<string>>();
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EngineProtectionDataTestPage" /> class.
        /// </summary>
        /// <param name="activityScheduler">The scheduler.</param>
        /// <param name="serviceFactory">The service factory.</param>
        public EngineProtectionDataTestPage(IActivityScheduler activityScheduler, 
                                            BeldaRen.Factory.IServiceFactory serviceFactory,
                                            Product vdaProduct, Product physicalProduct, User user) :base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Any exception from loading the XAML or building the lists is swallowed here, which
            // leaves the page open with no error shown. StartLiveParameter catches its own errors
            // and reports them in an alert instead.
            try
            {
                // Must run first because the lines below touch OilTempratureButton and
                // OilTempratureGrid, which exist only after the XAML is loaded.
                InitializeComponent();
                this.activityScheduler = activityScheduler;
                // Only the visibility of the oil temperature controls depends on this check. The
                // oil temperature parameters are still built and requested for every value of
                // App.Bs.
                if (App.Bs == "BS6")
                {
                    OilTempratureButton.IsVisible = true;
                    OilTempratureGrid.IsVisible = true;
                }
                // Starts the parameter read as part of construction, not when the page appears.
                InitializeParameterList();

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Defines thirty fixed parameters, ten per group, all on ECU type "EMS" with empty Values
        /// and Selected false, and hands a combined copy to StartLiveParameter. Several rows share
        /// one parameter ID and differ only by KeyName. For coolant, P1K7U appears seven times with
        /// keys from highestErrorAtAction to totalTimeOutsideLimit, so one ID feeds seven display
        /// rows, while P1JD0, P1JD1 and P1ANI have an empty KeyName.
        /// </summary>
        public void InitializeParameterList()
        {
            CoolantTemperatureParameterList = new List<ParameterSelectedModel>()
            {
                new ParameterSelectedModel(){ Description="Coolant temperature engine protection last time",ECUType="EMS",ParametersID="P1JD0",Selected=false,Unit="Deg .C",Values="",KeyName="",GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="Coolant temperature engine protection time",ECUType="EMS",ParametersID="P1JD1",Selected=false,Unit="sec.",Values="",KeyName="",GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="Life Time extreme value",ECUType="EMS",ParametersID="P1ANI",Selected=false,Unit="Deg .C",Values="",KeyName="",GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="Highest temperature during high coolant temperature error",ECUType="EMS",ParametersID="P1K7U",Selected=false,Unit="Deg .C",Values="",KeyName="highestErrorAtAction", GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="highest temperature reached.",ECUType="EMS",ParametersID="P1K7U",Selected=false,Unit="Deg .C",Values="", KeyName="highestOutsideLimit", GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="Over temperature time duration with error",ECUType="EMS",ParametersID="P1K7U",Selected=false,Unit="sec.",Values="", KeyName="latestActionDuration", GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="Latest duration outside limit",ECUType="EMS",ParametersID="P1K7U",Selected=false,Unit="sec.",Values="", KeyName="latestDurationOutsideLimit", GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="Total number of protections",ECUType="EMS",ParametersID="P1K7U",Selected=false,Unit="",Values="", KeyName="totalNumberOfActions", GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="Total number of protection exceeded",ECUType="EMS",ParametersID="P1K7U",Selected=false,Unit="",Values="", KeyName="totalNumberOfOutsideLimit", GroupName="CoolantTemperatureParameter"},
                new ParameterSelectedModel(){ Description="Total time protection exceeded",ECUType="EMS",ParametersID="P1K7U",Selected=false,Unit="sec.",Values="", KeyName="totalTimeOutsideLimit", GroupName="CoolantTemperatureParameter"},
            };
            // Oil pressure follows the same layout: seven rows share P1K6Y, one per KeyName, and
            // P1JD8, P1JD9 and P1ANT each stand alone with an empty KeyName.
            OilPressureParameterList = new List<ParameterSelectedModel>()
                  {
                      new ParameterSelectedModel(){ Description="Minimum Oil Pressure",ECUType="EMS",ParametersID="P1JD8",Selected=false,Unit="kPa",Values="",KeyName="",GroupName="OilPressureParameter"},
                        new ParameterSelectedModel(){ Description="Highest Oil Pressure Value",ECUType="EMS",ParametersID="P1K6Y",Selected=false,Unit="kPa",Values="",KeyName="highestErrorAtAction", GroupName="OilPressureParameter"},
            new ParameterSelectedModel(){ Description="Highest Outside Limit",ECUType="EMS",ParametersID="P1K6Y",Selected=false,Unit="kPa",Values="", KeyName="highestOutsideLimit", GroupName="OilPressureParameter"},
            new ParameterSelectedModel(){ Description="Latest Highest Oil Pressure Duration",ECUType="EMS",ParametersID="P1K6Y",Selected=false,Unit="sec.",Values="", KeyName="latestActionDuration", GroupName="OilPressureParameter"},
            new ParameterSelectedModel(){ Description="Latest Duration Outside Limit",ECUType="EMS",ParametersID="P1K6Y",Selected=false,Unit="sec.",Values="", KeyName="latestDurationOutsideLimit", GroupName="OilPressureParameter"},
            new ParameterSelectedModel(){ Description="Total Number of Occurence",ECUType="EMS",ParametersID="P1K6Y",Selected=false,Unit="",Values="", KeyName="totalNumberOfActions", GroupName="OilPressureParameter"},
            new ParameterSelectedModel(){ Description="Total Number Of Outside Limit",ECUType="EMS",ParametersID="P1K6Y",Selected=false,Unit="",Values="", KeyName="totalNumberOfOutsideLimit", GroupName="OilPressureParameter"},
            new ParameterSelectedModel(){ Description="Total Time Outside Limit",ECUType="EMS",ParametersID="P1K6Y",Selected=false,Unit="sec.",Values="", KeyName="totalTimeOutsideLimit", GroupName="OilPressureParameter"},
                new ParameterSelectedModel(){ Description="Oil pressure duration of latest engine protection",ECUType="EMS",ParametersID="P1JD9",Selected=false,Unit="sec.",Values="",KeyName="", GroupName="OilPressureParameter"},
                new ParameterSelectedModel(){ Description="Life time extreme value.",ECUType="EMS",ParametersID="P1ANT",Selected=false,Unit="kPa",Values="",KeyName="", GroupName="OilPressureParameter"}
                  };
            // Oil temperature uses the same seven KeyNames on P1K6Z, plus P1JEA, P1JEB and P1ANN
            // as single rows with an empty KeyName.
            OilTemperatureParameterList = new List<ParameterSelectedModel>()
                {
                    new ParameterSelectedModel(){ Description="Oil tempterature during last protection",ECUType="EMS",ParametersID="P1JEA",Selected=false,Unit="Deg .C",Values="",KeyName="",GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="Highest temperature during high oil temperature error",ECUType="EMS",ParametersID="P1K6Z",Selected=false,Unit="Deg .C",Values="",KeyName="highestErrorAtAction", GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="highest temperature reached.",ECUType="EMS",ParametersID="P1K6Z",Selected=false,Unit="Deg .C",Values="", KeyName="highestOutsideLimit", GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="Over temperature time duration with error",ECUType="EMS",ParametersID="P1K6Z",Selected=false,Unit="sec.",Values="", KeyName="latestActionDuration", GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="Latest duration outside limit",ECUType="EMS",ParametersID="P1K6Z",Selected=false,Unit="sec.",Values="", KeyName="latestDurationOutsideLimit", GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="Total number of protections",ECUType="EMS",ParametersID="P1K6Z",Selected=false,Unit="",Values="", KeyName="totalNumberOfActions", GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="Total number of protection exceeded",ECUType="EMS",ParametersID="P1K6Z",Selected=false,Unit="",Values="", KeyName="totalNumberOfOutsideLimit", GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="Total time protection exceeded",ECUType="EMS",ParametersID="P1K6Z",Selected=false,Unit="sec.",Values="", KeyName="totalTimeOutsideLimit", GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="Oil tempterature engine protection last time",ECUType="EMS",ParametersID="P1JEB",Selected=false,Unit="sec.",Values="",KeyName="", GroupName="OilTemperatureParameter"},
                    new ParameterSelectedModel(){ Description="Life Time Extreme value",ECUType="EMS",ParametersID="P1ANN",Selected=false,Unit="Deg .C",Values="",KeyName="", GroupName="OilTemperatureParameter"}
                };
            // Combined list in the order coolant, oil pressure, oil temperature.
            // StartLiveParameter keeps this order when it collects the IDs.
            AllParameterList = new List<ParameterSelectedModel>();
            foreach(var para in CoolantTemperatureParameterList)
            {
                // Each entry is rebuilt as a new model with the same property values rather than
                // adding the display list's object. NodeType is copied too, although none of the
                // initializers above set it.
                AllParameterList.Add(new ParameterSelectedModel() {Description=para.Description,ECUType=para.ECUType,GroupName=para.GroupName,KeyName=para.KeyName,NodeType=para.NodeType,ParametersID=para.ParametersID,Selected=para.Selected,Unit=para.Unit,Values=para.Values});
            }
            foreach (var para in OilPressureParameterList)
            {
                AllParameterList.Add(new ParameterSelectedModel() { Description = para.Description, ECUType = para.ECUType, GroupName = para.GroupName, KeyName = para.KeyName, NodeType = para.NodeType, ParametersID = para.ParametersID, Selected = para.Selected, Unit = para.Unit, Values = para.Values });
            }
            foreach (var para in OilTemperatureParameterList)
            {
                AllParameterList.Add(new ParameterSelectedModel() { Description = para.Description, ECUType = para.ECUType, GroupName = para.GroupName, KeyName = para.KeyName, NodeType = para.NodeType, ParametersID = para.ParametersID, Selected = para.Selected, Unit = para.Unit, Values = para.Values });
            }
            // With the lists above, this passes 30 models, all with ECUType "EMS".
            StartLiveParameter(AllParameterList);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// For back clicked
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Event Args</param>
        private void BackClicked(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the handler returns before the navigation finishes.
            Navigation.PopAsync();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Start Live parameter
        /// </summary>
        public void StartLiveParameter(List<ParameterSelectedModel> paraModels)
        {
            // Any failure in grouping, node lookup or StartRoutine is caught here. The catch
            // clears Working and shows the exception's message followed by its stack trace.
            try
            {
                // Set before any lookup. Only the catch block below sets Working back to false.
                Working = true;
                WorkingStatusText = "Test in proccess";
                // GroupBy keeps the order in which each ECU type first appears and the order of
                // models within a group. With the 30 models from InitializeParameterList, the
                // result is a single "EMS" group holding all 30 in their original order.
                var paraDictionaries = paraModels.GroupBy(u => u.ECUType)
                    .Select(grp => new { GroupID = grp.Key, ParameterList = grp.ToList() })
                    .ToList();
                // Only four ECU types are handled. A group with any other ECUType is skipped
                // without error, so its parameters are never requested.
                foreach (var paraDictionary in paraDictionaries)
                {
                    if (paraDictionary.GroupID == "EMS")
                    {
                        // IDs are collected without removing duplicates. For the EMS group the
                        // list has 30 strings, with P1K7U, P1K6Y and P1K6Z each appearing seven
                        // times.
                        var paras = new List<string>();
                        foreach (var para in paraDictionary.ParameterList)
                        {
                            paras.Add(para.ParametersID);
                        }
                        // First throws InvalidOperationException when the product has no node
                        // whose Id is "(1.1.0)". Add throws when Para already holds that node, for
                        // example if this method runs twice on one page. Both cases land in the
                        // catch below.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(1.1.0)")), paras);
                    }
                    else if (paraDictionary.GroupID == "IECU")
                    {
                        // Same pattern as the EMS branch for ECU type "IECU".
                        var paras = new List<string>();
                        foreach (var para in paraDictionary.ParameterList)
                        {
                            paras.Add(para.ParametersID);
                        }
                        // Looks up node "(6.2.0)", with the same exceptions as the EMS lookup when
                        // it is absent or already in Para.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(6.2.0)")), paras);
                    }
                    else if (paraDictionary.GroupID == "ACM")
                    {
                        // Same pattern as the EMS branch for ECU type "ACM".
                        var paras = new List<string>();
                        foreach (var para in paraDictionary.ParameterList)
                        {
                            paras.Add(para.ParametersID);
                        }
                        // Looks up node "(2.1.0)", with the same exceptions as the EMS lookup when
                        // it is absent or already in Para.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(2.1.0)")), paras);
                    }
                    else if (paraDictionary.GroupID == "TGW2")
                    {
                        // Same pattern as the EMS branch for ECU type "TGW2".
                        var paras = new List<string>();
                        foreach (var para in paraDictionary.ParameterList)
                        {
                            paras.Add(para.ParametersID);
                        }
                        // Looks up node "(12.1.0)", with the same exceptions as the EMS lookup
                        // when it is absent or already in Para.
                        Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(12.1.0)")), paras);
                    }
                }
                // Runs only after every group has been mapped, so a lookup failure for any one ECU
                // type stops the whole read and StartRoutine is never called.
                StartRoutine();
            }
            catch(Exception e)
            {
                // Resets the working flag so the page no longer reports a test in process after a
                // failure.
                Working = false;
                // DisplayAlert is not awaited, so the method returns while the alert is still
                // open.
                DisplayAlert("Error", e.Message + e.StackTrace, "Ok");
            }
        }
        #endregion






    }
}
