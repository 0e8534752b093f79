/*
 * Shows a list of chassis ids and, when one is tapped, identifies the connected vehicle for that
 * chassis and then opens the vehicle read-out page. The constructor turns each incoming model into
 * a list row. The tap handler matches the row against the nodes already in physicalProduct, runs
 * IdentifyVehicle, fetches central product data into vdaProduct, sets App-wide chassis values and
 * navigates. IdentifyVehicle and ReadNodesFromVehicle run a scheduler-driven reader on a pool
 * thread and block that thread on an AutoResetEvent until the reader's observable completes or
 * fails. The inherited physicalProduct and vdaProduct fields are shared state, and the tap handler
 * and GetPhysicalProduct replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeldaRen.Interfaces;
using BeldaRen.Model.DifferentChassis;
using BeldaRen.Model.ServerModels;
using BeldaRen.View.Node;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.Users;
using BeldaRen.Factory;
using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Security;
using NodeId = Torronix.Apis.Domain.Products.NodeId;
using ProductId = Torronix.Apis.Domain.Products.ProductId;

namespace BeldaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChassesIdPage : BasePage
    {
        private readonly IActivityScheduler activityScheduler;
        private List<ChassisIsClass> ChassisList = new List<ChassisIsClass>();
        private JobCardSession jobCardSession;
        private List<DifferentChassisModel> _list = new List<DifferentChassisModel>();
        /// <summary>
        /// FirstTimeTap is true only while a tap is being handled, so further taps do nothing until
        /// the handler resets it.
        /// </summary>
        bool FirstTimeTap; string IpAddress = string.Empty;
        private readonly IJwtStorage jwtStorage;
        private readonly IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        public ChassesIdPage(IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, List<DifferentChassisModel> list, Product vdaProduct, Product physicalProduct, IActivityScheduler activityScheduler, IServiceFactory serviceFactory, User user, string ipAddress, JobCardSession jobCardSession) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.jobCardSession = jobCardSession;
            this.jwtStorage = jwtStorage;
            this.deviceIdReader = deviceIdReader;
            this.loginStarter = loginStarter;
            this.IpAddress = ipAddress;
            this.activityScheduler = activityScheduler;
            this._list = list;
            foreach (DifferentChassisModel item in list)
            {
                ChassisIsClass chassisIsClass = new ChassisIsClass();
                // ChassisId joins series and number with no separator: series "A" and number
                // "12345" give "A12345". The separate parts are kept because the tap handler
                // matches on them.
                chassisIsClass.ChassisId = item.ProductId.ChassisId.ChassisSeries + item.ProductId.ChassisId.ChassisNumber;
                chassisIsClass.ChassisNumber = item.ProductId.ChassisId.ChassisNumber;
                chassisIsClass.ChassisSeries = item.ProductId.ChassisId.ChassisSeries;
                chassisIsClass.ReName = item.Name;
                ChassisList.Add(chassisIsClass);
            }
            chassisList.ItemsSource = ChassisList;
        }
        #region Identify Vehicle and Click Action Event
        private async void chassisList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            bool chassisFound = false;
            try
            {
                // Taps that arrive while an earlier one is still in progress are ignored. Both the
                // normal path and the catch block clear the flag again.
                if (!FirstTimeTap)
                {
                    FirstTimeTap = true;
                    Working = true;
                    ChassisIsClass chassis = e.Item as ChassisIsClass;
                    foreach (Node node in physicalProduct.Nodes)
                    {
                        // chassisFound stops a second matching node from running identification
                        // again and pushing a second page. foreach evaluates physicalProduct.Nodes
                        // once, so the loop keeps walking the original nodes even though
                        // physicalProduct is replaced below.
                        if (node.ProductId.ChassisId != null && node.ProductId.ChassisId.ChassisNumber == chassis.ChassisNumber && node.ProductId.ChassisId.ChassisSeries == chassis.ChassisSeries && !chassisFound)
                        {
                            // This node matches the id we are looking for. We will run a full scan to identify the product.
                            WorkingStatusText = String.Format("Identifying vehicle at Vocom II ({0}).", node.ProductId.ChassisId);
                            // physicalProduct is replaced by a product built from a fresh scan.
                            // Any exception the identification rethrows ends up in the catch block
                            // below.
                            physicalProduct = await IdentifyVehicle(chassis);
                            WorkingStatusText = String.Format("Retrieving product data for {0} from central systems...", node.ProductId.ChassisId);
                            vdaProduct = await serviceFactory.ProductService.GetProduct(node.ProductId.ChassisId, Torronix.Apis.Nams.ProductConfiguration.ContentFilterType.None);
                            var Serialobj = JsonConvert.SerializeObject(physicalProduct);
                            var firstNode = physicalProduct.Nodes.FirstOrDefault();
                            App.ChassisIdDiversion = "Blank_EcuAndDifferentChassisId";
                            // This value uses a hyphen, unlike the row's ChassisId: series "A" and
                            // number "12345" give "A-12345".
                            App.ChessisNumber = node.ProductId.ChassisId.ChassisSeries + "-" + node.ProductId.ChassisId.ChassisNumber;
                            await Navigation.PushAsync(new ReadDataFromVehiclePage(jwtStorage, deviceIdReader, loginStarter, vdaProduct, physicalProduct, activityScheduler, serviceFactory, user, IpAddress, jobCardSession));
                            chassisFound = true;
                            App.ChassisIdDivergence = true;
                        }
                    }
                    // When no node matches the tapped row, the handler only clears the busy state
                    // and shows no message.
                    Working = false; FirstTimeTap = false;
                }

            }
            catch (Exception ex)
            {
                Working = false; FirstTimeTap = false;
                DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Builds a new product for the given chassis id, stores it in the physicalProduct field as
        /// well as returning it, and adds each node read from the vehicle. ReadNodesFromVehicle
        /// returns null on any failure, and the foreach then throws a NullReferenceException to the
        /// caller.
        /// </summary>
        private async Task<Product> GetPhysicalProduct(string ChassisId)
        {
            physicalProduct = new Product(new ProductId(ChassisId));
            var accnodes = await ReadNodesFromVehicle();
            var Serialobj = JsonConvert.SerializeObject(accnodes);
            foreach (Node node in accnodes)
            {
                physicalProduct.AddNode(node);
            }
            return physicalProduct;
        }
        private Task<List<Node>> ReadNodesFromVehicle()
        {
            // The work runs on a pool thread because WaitOne below blocks until the reader
            // finishes, and the calling thread must not be held.
            return Task.Run(() =>
            {
                try
                {
                    var nodeReader = new NodeReader(activityScheduler, serviceFactory.Log, new List<NodeId>(), NodeProperties.IdentifyingHardwareSoftware);
                    var nodes = new List<Node>();
                    Exception exception = null;
                    // The event starts unsignaled. An AutoResetEvent keeps its signal until a wait
                    // consumes it, so a completion that fires before WaitOne still releases the
                    // wait.
                    var autoReset = new System.Threading.AutoResetEvent(false);

                    // Each batch of nodes is appended as it arrives. An error is recorded and then
                    // signals the event, and completion only signals.
                    nodeReader.Observable.Subscribe(x => nodes.AddRange(x), ex =>
                    {
                        exception = ex;
                        autoReset.Set();
                    }, () => { autoReset.Set(); });

                    nodeReader.ExecuteAsync();
                    autoReset.WaitOne();

                    // The reader's error is rethrown here, but the catch below turns every
                    // failure, this one included, into a null result.
                    if (exception != null)
                    {
                        throw exception;
                    }

                    return nodes;
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }

        private Task<Product> IdentifyVehicle(ChassisIsClass chassisIsClass)
        {
            return Task.Run(() =>
            {
                // Follows the same subscribe, execute and wait pattern as ReadNodesFromVehicle.
                // Here, though, failures are not swallowed; they are rethrown to the awaiting
                // caller.
                var productIdentifier = new ProductIdentifier(activityScheduler, serviceFactory.Log);
                var nodes = new List<Node>();
                Product identifiedProduct = null;
                var asyncWait = new System.Threading.AutoResetEvent(false);
                Exception exception = null;

                productIdentifier.Observable.Subscribe(x => nodes.AddRange(x), ex =>
                {
                    exception = ex;
                    asyncWait.Set();
                }, () =>
                {
                    // We've been fed all nodes. Next step is to identify which node that's the node which holds the right
                    // chassis id and connect the nodes to a product.


                    var productId = nodes.Where(node => node.ProductId?.ChassisId != null)
                        .FirstOrDefault(node => node.ProductId?.ChassisId.ChassisNumber == chassisIsClass.ChassisNumber && node.ProductId?.ChassisId.ChassisSeries == chassisIsClass.ChassisSeries)?.ProductId;

                    // The product id comes from the first scanned node whose chassis number and
                    // series both equal the tapped row. When none matches, the error is recorded,
                    // the product is still built with a null id, and the caller sees the error
                    // once the wait ends.
                    if (productId == null)
                    {
                        exception = new Exception("Unable to read out chassis id from the product.");
                    }

                    identifiedProduct = new Product(productId);

                    foreach (Node node in nodes)
                    {
                        identifiedProduct.AddNode(node);
                    }

                    // The event is signaled only after every node is added, so the waiting thread
                    // reads a fully assembled identifiedProduct.
                    asyncWait.Set();
                });

                productIdentifier.ExecuteAsync();
                asyncWait.WaitOne();

                if (exception != null)
                {
                    // Throwing inside Task.Run faults the returned task, so the exception surfaces
                    // where the tap handler awaits it.
                    throw exception;
                }

                return identifiedProduct;
            });
        }
        #endregion  Eng of Identify Vehicle and Click Action Event

    }
}
