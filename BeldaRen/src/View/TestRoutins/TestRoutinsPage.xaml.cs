/*
 * Lists the vehicle test routines and opens one detail page for each. Most routine buttons follow
 * the same sequence. First a button sets Working and a status text. It then builds a Routine with
 * a code, caption, input bitfield, target node and the parameters to monitor. Next it reads the
 * target node from the vehicle through ReadNodeFromVehicle and pushes the detail page with the
 * routine and node. Some buttons first read current parameter values through
 * ReadParametersFromVehicle and hand them to the page as well. Any failure while reading or
 * navigating lands in the button's catch block, which clears Working and shows the message.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.BS6.TestRoutins.EngineProtectionData;
using BeldaRen.View.BS6.TestRoutins.FuelConsumptionData;
using BeldaRen.View.TestRoutins.InjectoreCutOut;
using BeldaRen.View.TestRoutins.SwitchStatus;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestRoutinsPage : BasePage
    {
        public List<string> Parameters {get;set;}
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly IServiceFactory _serviceFactory;
        private readonly Node node;
        private IRoutineExecutor routineExecutor;
        /// <summary>
        /// The scheduler and service factory are kept for the read helpers and the detail pages;
        /// the products and user go to BasePage, which exposes them as vdaProduct, physicalProduct
        /// and User for the pages pushed here.
        /// </summary>
        public TestRoutinsPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user):base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            this.InitializeComponent();
            this.routine = routine;
            this.activityScheduler = activityScheduler;
            this._serviceFactory = serviceFactory;
            // Any "HideAlert" message sent by App clears the Working indicator on this page,
            // whichever routine set it.
            Xamarin.Forms.MessagingCenter.Subscribe<App>(this, "HideAlert", sender =>
            {
                Working = false;
            }
            );
        }

        /// <summary>
        /// Leaves this page by popping it; the returned task is not awaited.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Starts the Injector Shut-Off flow on node (1,1,0) and monitors P1E1L; the page that
        /// follows gets the routine and the node read from the vehicle.
        /// </summary>
        private async void BtnInjectorShutOff_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";
                // The input bitfield has one segment per injector, Injector1 to Injector6, all
                // starting at 0.
                Routine routine = new Routine
                {
                    Code = "R1AGJ",
                    Caption = "Injector Shut-Off",
                    InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                    {
                       { "Injector1", new BitSegment(0) },
                        { "Injector2", new BitSegment(0) },
                        { "Injector3", new BitSegment(0) },
                        { "Injector4", new BitSegment(0) },
                        { "Injector5", new Torronix.Apis.Domain.Parameters.Values.BitSegment(0) },
                        { "Injector6", new Torronix.Apis.Domain.Parameters.Values.BitSegment(0) }
                    }),
                    NodeId = new Torronix.Apis.Domain.Products.NodeNameId("1","1","0"),
                    ParameterToMonitor = new Dictionary<Torronix.Apis.Domain.Products.NodeId, List<string>>
                    {
                        {new Torronix.Apis.Domain.Products.NodeNameId("1","1","0"), new List<string>{ "P1E1L" } }
                    }
                };

                // Navigation happens only after the node read succeeds; an exception, such as the
                // "not found in the product." one, skips the push and goes to the catch block.
                var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new InjectoreCutOutTestRoutinePage(_serviceFactory, vdaProduct, physicalProduct, activityScheduler, routine,node, User));
                // Working is cleared only after the pushed page has been awaited; the catch block
                // clears it on failure.
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The Compression Test sends no input value (InputValue is null) and watches P1EXM and
        /// P1E1L on node (1,1,0).
        /// </summary>
        private async void BtnCompressionTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";

                Routine routine = new Routine
                {
                    Code = "R1AGX",
                    Caption = "Compression Test",
                    InputValue = null,
                    NodeId = new Torronix.Apis.Domain.Products.NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<Torronix.Apis.Domain.Products.NodeId, List<string>>
                    {
                        {new Torronix.Apis.Domain.Products.NodeNameId("1","1","0"), new List<string>{ "P1EXM", "P1E1L" } }
                    }
                };

                var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new View.BS6.TestRoutins.CompressionTest.CompressionTestRoutinePage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, routine,node, User));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                await DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The engine speed data reset differs from the plain flows: it reads the current P1RZE and
        /// P1RZF values first, so the reset page can show them.
        /// </summary>
        private async void BtnMaximumEngineSpeedReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";

                Routine routine = new Routine
                {
                    Code = "R1DVN",
                    Caption = "Maximum Engine Speed data reset",
                    InputValue = null,
                    NodeId = new Torronix.Apis.Domain.Products.NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<Torronix.Apis.Domain.Products.NodeId, List<string>>
                    {
                        {new Torronix.Apis.Domain.Products.NodeNameId("1","1","0"), new List<string>{ "P1RZE", "P1RZF" } }
                    }
                };
                var Parameter = new List<string>();
                Parameter.Add("P1RZE");
                Parameter.Add("P1RZF");
                // The read runs on a worker thread and completes only when the parameter reader
                // finishes; a warning or error from the reader is rethrown here and handled by the
                // catch below.
                List<Parameter> parameters = await this.ReadParametersFromVehicle(Parameter);
                var parameterData = JsonConvert.SerializeObject(parameters);
                // The node is read after the parameters, so a parameter failure stops the flow
                // before any node read is started.
                var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new View.TestRoutins.EngineSpeedReset.EngineSpeedResetRoutinePage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, routine, node, User, parameters));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                await DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The Urea Dosing flow runs inside Device.BeginInvokeOnMainThread. Its errors appear in
        /// the inline alert panel (alert and txt), which BtnOk_Clicked hides, rather than in a
        /// DisplayAlert dialog.
        /// </summary>
        private void BtnUreaSprayTest_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Working = true;
                    WorkingStatusText = "Test  Starting....";
                    // Unlike the other routines, this one targets node (2,1,0), with a single
                    // UreaDosing bit starting at 0 and P1FLN monitored.
                    Routine routine = new Routine
                    {
                        Code = "R1AG0",
                        Caption = "Urea Dosing",
                        InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                {
                        { "UreaDosing", new BitSegment(0) }
                }),
                        NodeId = new Torronix.Apis.Domain.Products.NodeNameId("2", "1", "0"),
                        ParameterToMonitor = new Dictionary<Torronix.Apis.Domain.Products.NodeId, List<string>>
                {
                        {new Torronix.Apis.Domain.Products.NodeNameId("2","1","0"),
                             new List<string> { "P1FLN", }}
               }
                    };

                    var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                    await Navigation.PushAsync(new View.TestRoutins.UreaSprayTest.UreaSprayTestPage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, routine, node, User));
                    Working = false;
                }
                catch (Exception ex)
                {
                    Working = false;
                    // The text matched here is the ending of the message that ReadNodeFromVehicle
                    // throws when the node is absent. For example, "Node (2.1.0) not found in the
                    // product." is shown as "System not found.", while any other error message is
                    // shown unchanged.
                    if (ex.Message.Contains("not found in the product."))
                    {
                        alert.IsVisible = true;
                        txt.Text = "System not found.";
                    }
                    else
                    {
                        alert.IsVisible = true;
                        txt.Text = ex.Message;
                    }
                }
            });
        }
        /// <summary>
        /// Starts the Exhaust After Treatment System Cleaning routine on node (1,1,0) and monitors
        /// five parameters on that node.
        /// </summary>
        private async void BtnDesulpherization_Clicked(object sender, EventArgs e)
        {
            try
            {

                Working = true;
                WorkingStatusText = "Test  Starting....";
                Routine routine = new Routine
                {
                    Code = "R1AEL",
                    Caption = "Exhaust After Treatment System Cleaning",
                    InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                    {
                        { "Option", new BitSegment(1) },
                        {"RESERVED_BIT2", new BitSegment(0) },
                        {"RESERVED_BIT3", new BitSegment(0) },
                        {"RESERVED_BIT4", new BitSegment(0) },
                        {"RESERVED_BIT5", new BitSegment(0) },
                        {"RESERVED_BIT6", new BitSegment(0) },
                        {"RESERVED_BIT7", new BitSegment(0) }
                    }),
                    NodeId = new Torronix.Apis.Domain.Products.NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<Torronix.Apis.Domain.Products.NodeId, List<string>>
                    {
                        {new Torronix.Apis.Domain.Products.NodeNameId("1","1","0"), new List<string>{ "P1E1L", "P1E18", "P1FVQ", "P1KNJ", "P1J6L" } }
                    }
                };

                var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new View.TestRoutins.Desulpherization.DesulpherizationRoutinePage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, routine, node, User));
                Working = false;

            }
            catch (Exception ex)
            {
                Working = false;
                DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Reads the named parameters with their information on a thread-pool thread and returns
        /// every parameter result collected. The reader's Observable pushes messages, and the
        /// AutoResetEvent turns that callback stream into one blocking wait inside Task.Run.
        /// </summary>
        private Task<List<Torronix.Apis.Domain.Parameters.Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                var parameters = new List<Torronix.Apis.Domain.Parameters.Parameter>();
                // The read uses the string "XW000002", the shared service log, the requested names
                // and ParameterProperties.IncludeInformation.
                var readParams = new Torronix.Apis.ProductCommunication.Scheduler.Parameters.ParameterReader(activityScheduler, "XW000002", _serviceFactory.Log, parametersToRead, ParameterProperties.IncludeInformation, null);
                Exception exception = null;

                // The event starts unsignalled and is set only by the error or completion
                // callback, so the wait below returns only after the stream has ended.
                var autoReset = new AutoResetEvent(false);
                readParams.Observable.Subscribe(x =>
                {
                    // A warning does not end the wait: its error is stored, and the method keeps
                    // collecting until completion. The error is then thrown, so results already
                    // gathered are discarded. A later warning replaces an earlier one.
                    if (x is Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.WarningResponse w)
                    {
                        exception = w.Error;
                        return;
                    }

                    // Only ParameterReaderResponseBase messages add to the results; any other
                    // message type is ignored.
                    if (!(x is ParameterReaderResponseBase response))
                    {
                        return;
                    }

                    parameters.AddRange(response.ParameterResults);
                }, ex => { exception = ex; autoReset.Set(); }, () => { autoReset.Set(); });

                // The subscription is made before ExecuteAsync, so no message is missed. The
                // returned task is not awaited; the event is what signals the end.
                readParams.ExecuteAsync();
                // The wait has no timeout, so the task stays pending until the reader either
                // errors or completes.
                autoReset.WaitOne();
                autoReset.Dispose();

                // Throwing inside Task.Run faults the returned task, which makes the awaiting
                // button handler receive the exception in its catch block.
                if (exception != null)
                {
                    throw exception;
                }

                return parameters;
            });
        }
        /// <summary>
        /// Reads the nodes reported by the vehicle on a worker thread and returns the one whose id
        /// matches nodeId. It uses the same subscribe, execute and wait pattern as
        /// ReadParametersFromVehicle.
        /// </summary>
        private Task<Torronix.Apis.Domain.Products.Node> ReadNodeFromVehicle(IActivityScheduler activityScheduler, NodeId nodeId)
        {
            return Task.Run(() =>
            {
                // The reader is built with an empty node id list and
                // NodeProperties.IncludeNodeInfo; every batch it emits is collected.
                var nodeReader = new NodeReader(activityScheduler, _serviceFactory.Log, new List<Torronix.Apis.Domain.Products.NodeId>(), NodeProperties.IncludeNodeInfo);

                var nodes = new List<Torronix.Apis.Domain.Products.Node>();
                Exception exception = null;

                var autoReset = new AutoResetEvent(false);

                nodeReader.Observable.Subscribe(x =>
                {
                    nodes.AddRange(x);
                }, ex => {
                    // On error this also sets Working and the status text "Test in progress....".
                    // Callers then clear Working in their own catch blocks after the rethrow.
                    Working = true;
                    WorkingStatusText = "Test in progress....";
                    exception = ex; autoReset.Set(); }, () => { autoReset.Set(); });

                nodeReader.ExecuteAsync();
                autoReset.WaitOne();
                autoReset.Dispose();

                if (exception != null)
                {
                    throw exception;
                }

                // Ids are matched by their string forms, so two NodeId objects with equal text
                // match even if they are different instances. The first match wins.
                Torronix.Apis.Domain.Products.Node matchedNode = nodes?.FirstOrDefault(node => node.NodeId.Id.ToString() == nodeId.Id.ToString());

                if (matchedNode == null)
                {
                    // The wording here is what BtnUreaSprayTest_Clicked looks for to show "System
                    // not found."; changing it changes that screen.
                    throw new Exception($"Node {nodeId.Id} not found in the product.");
                }

                return matchedNode;
            });
        }
        /// <summary>
        /// Starts the Pressure Relieve Volve Reset. Like the engine speed reset, it reads P1MDX and
        /// P1MDY before navigating. It also passes the page a title derived from the node id.
        /// </summary>
        private async void BtnPressureReleaseValveReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";

                Routine routine = new Routine
                {
                    Code = "R1AIU",
                    Caption = "Pressure Relieve Volve Reset",
                    InputValue = null,
                    NodeId = new Torronix.Apis.Domain.Products.NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<Torronix.Apis.Domain.Products.NodeId, List<string>>
                    {
                        {new Torronix.Apis.Domain.Products.NodeNameId("1","1","0"), new List<string>{ "P1MDX", "P1MDY" } }
                    }
                };
                var Parameter = new List<string>();
                Parameter.Add("P1MDX");
                Parameter.Add("P1MDY");
                List<Parameter> parameters = await this.ReadParametersFromVehicle(Parameter);
                var parameterData = JsonConvert.SerializeObject(parameters);
                var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                // The title comes from the id of the node actually read from the vehicle, not from
                // the routine's NodeId.
                string strTitle = GetECUName(node.NodeId.Id);
                await Navigation.PushAsync(new View.BS6.TestRoutins.BtnPressureRelieveVolveReset.BtnPressureRelieveVolveReset(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, routine, node, User, parameters, strTitle));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Maps a node id string to a short ECU name through exact string cases. For example,
        /// "(1.1.0)" gives "EMS", "(2.1.0)" gives "ACM", and any other text, including null, gives
        /// "NA". The comparison is case- and format-sensitive, so "1.1.0" without parentheses also
        /// gives "NA".
        /// </summary>
        public string GetECUName(string NodeID)
        {
            try
            {
                string strEcuName = string.Empty;

                switch (NodeID)
                {
                    case "(1.1.0)":
                        strEcuName = "EMS";
                        break;
                    case "(6.2.0)":
                        strEcuName = "IECU";
                        break;
                    case "(2.1.0)":
                        strEcuName = "ACM";
                        break;
                    case "(12.1.0)":
                        strEcuName = "TGW2";
                        break;
                    default:
                        strEcuName = "NA";
                        break;
                }

                return strEcuName;
            }
            catch (Exception ex)
            {
                Working = false;
                return "";
            }

        }

        /// <summary>
        /// Opens the EGR valve test with no routine and no node read. The page is given only the
        /// scheduler, factory, products and user, and Working is not set here.
        /// </summary>
        private async void BtnEGRValveTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new View.TestRoutins.EGRValveTest.EGRValveTestPage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, User));
            }
            catch (Exception ex)
            {
                Working = false;
                DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The NOx Conversion Test targets node (1,1,0), but its monitoring map covers two nodes:
        /// P1KNJ on (2,1,0) and five parameters on (1,1,0). Only the target node is read and passed
        /// to the page.
        /// </summary>
        private async void BtnNOxConversionTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";

                Routine routine = new Routine
                {
                    Code = "R1AF9",
                    Caption = "NOx Conversion Test",
                    InputValue = null,
                    NodeId = new Torronix.Apis.Domain.Products.NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<Torronix.Apis.Domain.Products.NodeId, List<string>>
                    {
                        {new Torronix.Apis.Domain.Products.NodeNameId("2","1","0"),new List<string>{"P1KNJ"} },
                        {new Torronix.Apis.Domain.Products.NodeNameId("1","1","0"), new List<string>{ "P1J6L","P1G2X","P1E1L", "P1E18", "P1FVQ" } }
                    }
                };

                var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new View.BS6.TestRoutins.NOxConversionTest.NOxConversionTestPage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, routine,node, User));
                Working = false;

            }
            catch (Exception ex)
            {
                Working = false;
                // This is the only handler that logs the full exception text before showing the
                // message.
                _serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Hides the inline alert panel that the Urea Dosing flow shows on error.
        /// </summary>
        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            {
                alert.IsVisible = false;
            }
        }
        /// <summary>
        /// Goes back two levels: it first removes the page just beneath this one from the stack and
        /// then pops this page. The stack must hold at least two pages, or the index is negative.
        /// </summary>
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // With i starting at 1 and the bound at 2, the body runs exactly once.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// The remaining buttons push their pages directly. They build no routine and read no node,
        /// and they don't set Working. Any error in the page constructor is not caught here.
        /// </summary>
        private void BtnSwitchStatus_Clicked(object sender, EventArgs e)
        {

            Navigation.PushAsync(new SwitchStatusRoutinePage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, User));
        }

        private void BtnEngineProtectionData_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new View.BS6.TestRoutins.EngineProtectionData.EngineProtectionDataTestPage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, User));
        }

        private void BtnFuelConsumptionData_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new FuelConsumptionDataTestPage(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, User));
        }

        /// <summary>
        /// This button opens the CompressionAndJacobBrakeTestDetail page with the same arguments as
        /// the other direct pages.
        /// </summary>
        private void BtnEATSTemperingCheckTest_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new TestRoutins.CompressionAndJacobBrake.CompressionAndJacobBrakeTestDetail(activityScheduler, _serviceFactory, vdaProduct, physicalProduct, User));
        }

        private void BtnCylinderBalancingTest_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new View.BS6.TestRoutins.CylinderBalancing.CylinderBalancingTest(activityScheduler, _serviceFactory, vdaProduct, physicalProduct,  User));
        }
    }
}
