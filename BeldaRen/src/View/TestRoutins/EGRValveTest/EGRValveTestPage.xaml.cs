/*
 * Lists the EGR valve tests and opens one when its button is tapped. Each button hands OpenTest a
 * caption, the parameters to monitor and a delegate that builds the test page. OpenTest builds a
 * routine with code R1AHQ for node 1/1/0, reads that node from the vehicle on a pool thread, then
 * pushes the page the delegate returns. The Working flag and status text are set while the read
 * runs and are cleared on success or failure, and any error from the read or the push is shown in
 * an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.View.TestRoutins.EGRValveTest.ElectricalEgr;
using BeldaRen.View.TestRoutins.EGRValveTest.MechanicalEgr;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.Security.Users;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.EGRValveTest
{
    using Node = Torronix.Apis.Domain.Products.Node;

    /// <summary>
    /// Lists the EGR valve tests. A test reads its control unit from the vehicle before its
    /// routine page opens.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EGRValveTestPage : BasePage
    {
        private readonly IActivityScheduler activityScheduler;

        public EGRValveTestPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }

        private void BtnElectricalEGRValveTest_Clicked(object sender, EventArgs e)
        {
            // The delegate runs only after the node read succeeds, and it receives the routine and
            // node that OpenTest built.
            OpenTest("Electrical EGR Valve ", new List<string> { "P1EL1" },
                (routine, node) => new ElectricalEGRValveTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, "EMS"));
        }

        private void BtnMechanicalEGRValveTest_Clicked(object sender, EventArgs e)
        {
            // Same routine as the electrical test but with two monitored parameters instead of
            // one.
            OpenTest("Mechanical EGR Valve ", new List<string> { "P1FWJ", "P1E2L" },
                (routine, node) => new MechanicalEGRValveTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, "EMS"));
        }

        /// <summary>
        /// Opens the page of an EGR valve test: its routine monitors the given parameters of the EMS.
        /// </summary>
        private async void OpenTest(string caption, List<string> parametersToMonitor, Func<Models.Routine, Node, Xamarin.Forms.Page> testPage)
        {
            // OpenTest is async void, so no caller can observe its exceptions; this catch turns
            // every failure into an alert.
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";

                var routine = new Models.Routine
                {
                    Code = "R1AHQ",
                    Caption = caption,
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                    {
                        { new NodeNameId("1", "1", "0"), parametersToMonitor }
                    }
                };

                // The await resumes on the UI context, so the push below runs on the UI thread.
                var node = await ReadNodeFromVehicle(routine.NodeId);
                await Navigation.PushAsync(testPage(routine, node));
                Working = false;
            }
            catch (Exception ex)
            {
                Working = false;
                await DisplayAlert("Alert", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Reads the nodes of the vehicle on a pool thread and returns the one with the given id.
        /// </summary>
        private Task<Node> ReadNodeFromVehicle(NodeId nodeId)
        {
            // Task.Run keeps the blocking WaitOne below off the UI thread.
            return Task.Run(() =>
            {
                var nodeReader = new NodeReader(activityScheduler, serviceFactory.Log, new List<NodeId>(), NodeProperties.Identification);
                var nodes = new List<Node>();
                Exception exception = null;
                var autoReset = new AutoResetEvent(false);

                // Each batch is appended to nodes; an error is stored, and either completion or
                // error releases the wait, so the thread blocks until the reader ends.
                nodeReader.Observable.Subscribe(x => nodes.AddRange(x), ex =>
                {
                    exception = ex;
                    autoReset.Set();
                }, () => autoReset.Set());

                nodeReader.ExecuteAsync();
                autoReset.WaitOne();

                if (exception != null)
                {
                    // Throwing inside Task.Run faults the returned task, so the await in OpenTest
                    // throws and its message reaches the alert.
                    throw exception;
                }

                // Ids are compared by their text, and the first node whose id text matches is
                // taken.
                Node matchedNode = nodes.FirstOrDefault(node => node.NodeId.Id.ToString() == nodeId.Id.ToString());
                if (matchedNode == null)
                {
                    throw new Exception($"Node {nodeId.Id} not found in the product.");
                }

                return matchedNode;
            });
        }
    }
}
