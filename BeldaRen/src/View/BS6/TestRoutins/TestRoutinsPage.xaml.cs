/*
 * Presents a menu of vehicle test routines and opens a dedicated page for the one the user taps.
 * Most button handlers build a Models.Routine holding a routine code, an optional bitfield input,
 * a target node id and a map from node id to the parameter codes to watch. They then read the
 * target node, and for some routines the current parameter values, through the shared activity
 * scheduler. Both reads wrap a reactive reader, blocking a pool thread until it completes, so
 * failures surface as faulted tasks that reach each handler's catch. Errors are logged and shown
 * either in a dialog or in the inline alert panel.
 */
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using BeldaRen.View.BS6.TestRoutins.CompressionTest;
using BeldaRen.View.BS6.TestRoutins.ResetOfLoggedDPFLevels;
using BeldaRen.View.BS6.TestRoutins.BtnPressureRelieveVolveReset;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using BeldaRen.View.BS6.TestRoutins.NOxConversionTest;
using BeldaRen.View.BS6.TestRoutins.EngineProtectionData;
using BeldaRen.View.BS6.TestRoutins.FuelConsumptionData;
using BeldaRen.View.BS6.TestRoutins.DPFRegeneration;
using BeldaRen.View.TestRoutins.InjectoreCutOut;
using BeldaRen.View.TestRoutins.EngineSpeedReset;
using BeldaRen.View.TestRoutins.UreaSprayTest;
using BeldaRen.View.TestRoutins.EGRValveTest.ElectricalEgr;
using BeldaRen.View.TestRoutins.SwitchStatus;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace BeldaRen.View.BS6.TestRoutins
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestRoutinsPage : BasePage
    {
        private readonly Models.Routine routine;
        /// <summary>
        /// Set once in the constructor and passed to every parameter reader, node reader and
        /// routine page this page creates.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        public List<string> Parameters { get; set; }
        private readonly Node node;
        private IRoutineExecutor routineExecutor;
        /// <summary>
        /// Only the scheduler is kept here; the service factory, both products and the user go to
        /// BasePage, and the handlers below use them as serviceFactory, vdaProduct, physicalProduct
        /// and user.
        /// </summary>
        public TestRoutinsPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }
        /// <summary>
        /// Returns to the previous page on the navigation stack.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Builds an injector shutoff routine whose input bitfield has six injector segments, all
        /// set to 0, and which watches P1E1L on node 1.1.0 while it runs.
        /// </summary>
        private async void BtnInjectorShutOff_Clicked(object sender, EventArgs e)
        {
            try
            {

                var routine = new Models.Routine
                {
                    Code = "R1AGJ",
                    Caption = "Injector Shutoff",
                    InputValue =
                    new BitfieldValue(
                        new Dictionary<string, BitSegment>
                        {
                            {"Injector1", new BitSegment(0) },
                            {"Injector2", new BitSegment(0) },
                            {"Injector3", new BitSegment(0) },
                            {"Injector4", new BitSegment(0) },
                            {"Injector5", new BitSegment(0) },
                            {"Injector6", new BitSegment(0) }
                        }),
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("1", "1", "0"), new List<string>
                        {
                          "P1E1L"
                        } }
                    }
                };

                // If the node read fails, the awaited read throws and the page is not opened.
                Node physicalnode = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                // The node passed here is the one returned by the vehicle read, not a node taken
                // from either product.
                await Navigation.PushAsync(new InjectoreCutOutTestRoutinePage(serviceFactory, vdaProduct, physicalProduct, activityScheduler, routine, physicalnode, user));
                Working = false;
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes to the log, while the
                // user sees only the message.
                Working = false;
                serviceFactory.Log.Error(ex.ToString());
                await this.DisplayAlert("error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The compression test sends no input value and watches two parameters, P1EXM and P1E1L,
        /// on node 1.1.0.
        /// </summary>
        private async void BtnCompressionTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The busy flag and status text are set before the awaited read and cleared on
                // both the success and the failure path.
                Working = true;
                WorkingStatusText = "Test  Starting....";
                Models.Routine routine = new Models.Routine
                {
                    Code = "R1AGX",
                    Caption = "Compression Test",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("1", "1", "0"), new List<string>
                        {
                          "P1EXM","P1E1L"
                        } }
                    }
                };

                Node physicalnode = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new CompressionTestRoutinePage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, physicalnode, user));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                serviceFactory.Log.Error(ex.ToString());
                await this.DisplayAlert("error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Unlike the plain routines, this one also reads the current values of the two parameters
        /// it watches before opening the page, so the page receives values from before the reset.
        /// </summary>
        private async void BtnMaximumEngineSpeedReset_Clicked(object sender, EventArgs e)
        {
            try
            {

                Working = true;
                WorkingStatusText = "Test  Starting....";
                var routine = new Models.Routine
                {
                    Code = "R1DVN",
                    Caption = "Maximum Engine Speed data reset",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("1", "1", "0"), new List<string>
                        {
                          "P1I80","P1QCQ"
                        } }
                    }
                };

                var parametersToRead = new List<string>();

                parametersToRead.Add("P1I80");
                parametersToRead.Add("P1QCQ");

                // The read runs on a pool thread; a warning or stream error from the reader faults
                // this await and sends control to the catch below before any node read.
                var vehicleParameters = await ReadParametersFromVehicle(parametersToRead);
                var jsonString = JsonConvert.SerializeObject(vehicleParameters);

                // The node is read only after the parameter read succeeds, so a failure at either
                // step stops navigation.
                Node physicalnode = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new EngineSpeedResetRoutinePage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, physicalnode, user, vehicleParameters));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                serviceFactory.Log.Error(ex.ToString());
                await this.DisplayAlert("error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The urea dosing routine targets node 2.1.0 rather than 1.1.0, with a single UreaDosing
        /// segment set to 0 and P1FLN watched on that same node.
        /// </summary>
        private async void BtnUreaSprayTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";
                var routine = new Models.Routine
                {
                    Code = "R1AG0",
                    Caption = "Urea Dosing",
                    InputValue =
                    new BitfieldValue(
                        new Dictionary<string, BitSegment>
                        {
                            {"UreaDosing", new BitSegment(0) }
                        }),
                    NodeId = new NodeNameId("2", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("2", "1", "0"), new List<string>
                        {
                          "P1FLN"
                        } }
                    }
                };

                Node physicalnode = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);                
                await Navigation.PushAsync(new UreaSprayTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, 
                    routine, physicalnode, user));
               
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                // The matched text is the ending of the exception thrown by ReadNodeFromVehicle
                // when no node has the requested id. For example, if node 2.1.0 is absent from the
                // read, the message ends with "not found in the product." and the panel shows
                // "System not found."; any other error shows its own message.
                if (ex.Message.Contains("not found in the product."))
                {
                    // This handler uses the inline alert panel instead of a dialog and does not
                    // log; the panel stays visible until BtnOk_Clicked hides it.
                    alert.IsVisible = true;
                    txt.Text = "System not found.";
                }
                else
                {
                    alert.IsVisible = true;
                    txt.Text = ex.Message;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the engine speed reset: it reads P1HTL and P1HTM first, then
        /// the node, and passes both to the page.
        /// </summary>
        private async void BtnDPFValueReset_Clicked(object sender, EventArgs e)
        {
            try
            {                
                Working = true;
                WorkingStatusText = "Test  Starting....";
                var routine = new Models.Routine
                {
                    Code = "R1AGC",
                    Caption = "DPF Value Reset",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("1", "1", "0"), new List<string>
                        {
                          "P1HTL","P1HTM"
                        } }
                    }
                };

                var parametersToRead = new List<string>();

                parametersToRead.Add("P1HTL");
                parametersToRead.Add("P1HTM");

                var vehicleParameters = await ReadParametersFromVehicle(parametersToRead);
                var jsonString = JsonConvert.SerializeObject(vehicleParameters);

                Node physicalnode = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                // The fully qualified name selects the routine page class from the
                // ResetOfLoggedDPFLevels namespace.
                await Navigation.PushAsync(new TestRoutins.ResetOfLoggedDPFLevels.ResetOfLoggedRoutinePage(activityScheduler, serviceFactory, vdaProduct, 
                    physicalProduct, routine, physicalnode, user, vehicleParameters));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                serviceFactory.Log.Error(ex.ToString());
                await this.DisplayAlert("error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The Option segment is set to 2 and the reserved segments to 0. The routine targets node
        /// 1.1.0 but watches parameters on both node 2.1.0 and node 1.1.0, so the map has two
        /// entries.
        /// </summary>
        private async void BtnDPFReGeneration_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";
                var routine = new Models.Routine
                {
                    Code = "R1AEL",
                    Caption = "DPF Regeneration",
                    InputValue =
                    new BitfieldValue(
                        new Dictionary<string, BitSegment>
                        {
                            {"Option", new BitSegment(2) },
                            {"RESERVED_BIT2", new BitSegment(0) },
                            {"RESERVED_BIT3", new BitSegment(0) },
                            {"RESERVED_BIT4", new BitSegment(0) },
                            {"RESERVED_BIT5", new BitSegment(0) },
                            {"RESERVED_BIT6", new BitSegment(0) },
                            {"RESERVED_BIT7", new BitSegment(0) },
                        }),
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("2", "1", "0"), new List<string>
                        {
                          "P1E2B","P1E2C"
                        } },{ new NodeNameId("1", "1", "0"), new List<string>
                        {
                          "P1HTM","P1RJT","P1G2X","P1E1L","P1E18","P1FVQ","P11MZ"
                        } }
                    }
                };

                // This handler takes the node from physicalProduct instead of reading the vehicle,
                // comparing the Id values directly rather than their strings. FirstOrDefault
                // yields null when no node matches, and that null is passed on to the page.
                Node physicalnode = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == routine.NodeId.Id);
                await Navigation.PushAsync(new DPFRegenerationRoutinePage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, physicalnode, user));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                serviceFactory.Log.Error(ex.ToString());
                await this.DisplayAlert("error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The EGR valve routine sends no input and watches P1EL1; it also resolves a display name
        /// for the node it read.
        /// </summary>
        private async void BtnElectricalEGRValveTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";

                var routine = new Models.Routine
                {
                    Code = "R1AHQ",
                    Caption = "Electrical EGR Valve ",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("1", "1", "0"), new List<string>
                        {
                          "P1EL1"
                        } }
                    }
                };

                Node physicalnode = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);


                // physicalnode comes from ReadNodeFromVehicle, which faults on failure, and the
                // catch below shows that exception's message.
                string ECUName = this.GetECUName(physicalnode.NodeId.Id);
                // The ECU name comes from GetECUName, so an id outside its table reaches the page
                // as "NA".
                await Navigation.PushAsync(new ElectricalEGRValveTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, physicalnode, user, ECUName));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                // This catch shows the message without logging it here; a failed node read has
                // already been logged inside ReadNodeFromVehicle.
                this.DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Combines both patterns above: it reads P1MDX and P1MDY, then the node, then the ECU
        /// name, and passes all three to the page.
        /// </summary>
        private async void BtnPressureReleaseValveReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";

                var routine = new Models.Routine
                {
                    Code = "R1AIU",
                    Caption = "Pressure Relieve Volve Reset",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("1", "1", "0"), new List<string>
                        {
                          "P1MDX", "P1MDY"
                        } }
                    }
                };

                var parametersToRead = new List<string>();

                parametersToRead.Add("P1MDX");
                parametersToRead.Add("P1MDY");

                var vehicleParameters = await ReadParametersFromVehicle(parametersToRead);
                var jsonString = JsonConvert.SerializeObject(vehicleParameters);

                Node physicalnode = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);

                string ECUName = this.GetECUName(physicalnode.NodeId.Id);
                await Navigation.PushAsync(new BtnPressureRelieveVolveReset.BtnPressureRelieveVolveReset(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, physicalnode, user, vehicleParameters, ECUName));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                this.DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Creates a fresh ParameterReader for the given codes and collects its results into one
        /// list. Task.Run lets the blocking wait happen on a pool thread instead of the caller's
        /// thread. The task either returns every collected Parameter or faults with the stored
        /// error.
        /// </summary>
        private Task<List<Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run<List<Parameter>>(() =>
            {
                List<Parameter> parameters = new List<Parameter>();

                // ParameterProperties.None is passed, so no extra parameter properties are
                // requested for this read.
                var parameterReader = new ParameterReader(activityScheduler, "XW000002", serviceFactory.Log, parametersToRead, ParameterProperties.None);

                Exception error = null;
                // The event starts unsignaled, and only the error or completion callback sets it,
                // so the wait below lasts until the stream ends.
                var autoReset = new AutoResetEvent(false);
                parameterReader.Observable
                    .Subscribe(x =>
                    {
                        // A warning only records its error and does not signal, so reading goes
                        // on. The error is thrown after completion, and a later warning or stream
                        // error replaces an earlier one.
                        if (x is WarningResponse warning)
                        {
                            error = warning.Error;
                            return;
                        }

                        // Responses that are neither warnings nor parameter results are ignored.
                        if (!(x is ParameterReaderResponseBase readParameterResponse)) return;

                        // Results from every response are appended in the order they arrive, so
                        // one read can be spread over several responses.
                        parameters.AddRange(readParameterResponse.ParameterResults);
                    }, (ex) =>
                    {
                        error = ex;
                        autoReset.Set();
                    },
                    () =>
                    {
                        autoReset.Set();
                    }
                    );
                // The subscription is already in place when execution starts. This call is not
                // awaited, and WaitOne has no timeout, so the thread stays blocked until the
                // stream completes or errors.
                parameterReader.ExecuteAsync();
                autoReset.WaitOne();
                // Throwing inside the Task.Run delegate faults the returned task, which rethrows
                // at the caller's await.
                if (error != null) throw error;

                return parameters;
            });
        }
        /// <summary>
        /// Reads all nodes from the vehicle, because the empty id list is passed to the reader. It
        /// then picks the one whose id string matches nodeId. Any failure inside, including a read
        /// error or no match, is logged here and faults the returned task.
        /// </summary>
        private Task<Node> ReadNodeFromVehicle(IActivityScheduler activityScheduler, NodeId nodeId)
        {
            // As with the parameter read, Task.Run keeps the blocking wait on a pool thread.
            return Task.Run(() =>
            {
                try
                {
                    var nodeReader = new NodeReader(activityScheduler, serviceFactory.Log, new List<NodeId>(), NodeProperties.Identification);
                    var nodes = new List<Node>();
                    Exception error = null;
                    var autoReset = new AutoResetEvent(false);
                    nodeReader.Observable
                        .Subscribe(
                        x =>
                        {
                            // Each emission is a batch of nodes, so nodes from several batches
                            // accumulate before the match below.
                            nodes.AddRange(x);
                        }, (ex) =>
                        {
                            error = ex;
                            autoReset.Set();
                        },
                        () =>
                        {
                            autoReset.Set();
                        }
                        );

                    nodeReader.ExecuteAsync();
                    autoReset.WaitOne();

                    if (error != null) throw error;
                    // Both ids are compared by their string form, and if several nodes share an id
                    // the first one read wins.
                    Node node = nodes.FirstOrDefault(n => n.NodeId.Id.ToString() == nodeId.Id.ToString());

                    // This exception is logged by the enclosing catch below and then rethrown to
                    // the caller.
                    if (node == null) throw new Exception("Node " + nodeId.Id + " not found in the product.");

                    return node;
                }
                catch (Exception ex)
                {
                    serviceFactory.Log.Error(ex.ToString());
                    // A bare throw passes on the original exception with its stack trace after
                    // logging it.
                    throw;
                }
            });
        }

        /// <summary>
        /// Maps a node id string to a short ECU label by exact, case-sensitive match against four
        /// ids written in parentheses. For example, "(2.1.0)" gives "ACM". Any other value,
        /// including null, falls to the default case and gives "NA".
        /// </summary>
        public string GetECUName(string NodeID)
        {
            try
            {
                string str = string.Empty;

                switch (NodeID)
                {
                    case "(1.1.0)":
                        str = "EMS";
                        break;
                    case "(6.2.0)":
                        str = "IECU";
                        break;
                    case "(2.1.0)":
                        str = "ACM";
                        break;
                    case "(12.1.0)":
                        str = "TGW2";
                        break;
                    default:
                        str = "NA";
                        break;
                }
                return str;
            }
            catch (Exception ex)
            {
                // An empty string is returned only if the lookup above throws.
                return "";
            }
        }

        /// <summary>
        /// Hides the inline alert panel that the urea dosing handler shows on failure.
        /// </summary>
        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            this.alert.IsVisible = false;
        }

        /// <summary>
        /// The NOx conversion test watches three parameters on node 2.1.0 and seven on node 1.1.0,
        /// but reads only node 1.1.0 before opening the page.
        /// </summary>
        private async void BtnNOxConversionTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";
                var routine = new Models.Routine
                {
                    Code = "R1AF9",
                    Caption = "NOx Conversion Test",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("2", "1", "0"), new List<string>
                        {
                          "P1E2B","P1E2C","P1FLN"
                        } },{ new NodeNameId("1", "1", "0"), new List<string>
                        {
                          "P1HTM", "P11MZ","P1RJT","P1G2X","P1E1L","P1E18","P1FVQ"
                        } }
                    }
                };

                Node physicalnode = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new NOxConversionTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, physicalnode, user));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                serviceFactory.Log.Error(ex.ToString());
                await this.DisplayAlert("error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The three handlers from here on build no routine, do no vehicle reads and have no error
        /// handling; each pushes its page directly with the shared context.
        /// </summary>
        private void BtnFuelConsumptionData_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new FuelConsumptionDataTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        /// <summary>
        /// Opens the engine protection data page with the shared scheduler, factory, products and
        /// user.
        /// </summary>
        private void BtnEngineProtectionData_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new EngineProtectionDataTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }
        /// <summary>
        /// Opens the switch status page in the same way, without reading the vehicle first.
        /// </summary>
        private void BtnSwitchStatus_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new SwitchStatusRoutinePage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }
    }


}
