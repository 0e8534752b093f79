/*
 * A Xamarin.Forms page that offers software update, hardware replacement and accessory kit actions
 * for a product, and sets which buttons are enabled from App.ChassisIdDiversion each time it
 * appears. The update and replace handlers first read the nodes currently on the vehicle through a
 * NodeReader on a background thread. They collect those nodes into a new Product with the same
 * chassis id, then push the next page. The remaining handlers move back through the navigation
 * stack.
 */
using BeldaRen.View.SwdlReplace;
using BeldaRen.Views;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Programming
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramingPage : BasePage
    {
        private readonly IActivityScheduler activityScheduler;

        /// <summary>
        /// The service factory, both products and the user are handed to BasePage; this class keeps
        /// only the scheduler, which the node reader and every pushed page use.
        /// </summary>
        public ProgramingPage(IActivityScheduler activityScheduler, Factory.IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {

                InitializeComponent();

                this.activityScheduler = activityScheduler;
            }
            catch (Exception ex)
            {

            }
        }


        protected override void OnAppearing()
        {
            // Only these two values change button state; any other value leaves the enabled flags
            // as they already were, and the blank case leaves the replace button untouched.
            if (App.ChassisIdDiversion == "Blank_EcuAndDifferentChassisId")
            {
                BtnUpdateSoftWare.IsEnabled = false;
            }
            else if (App.ChassisIdDiversion == "NodesMatched")
            {
                BtnUpdateSoftWare.IsEnabled = true;
                BtnReplaceHardware.IsEnabled = true;
            }

            base.OnAppearing();
        }

        async void BtnUpdateSoftWare_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Working is cleared on both the success and the failure path, so the busy state
                // ends either way.
                Working = true;

                WorkingStatusText = string.Format("Reading nodes from {0}...", physicalProduct.ProductId.ChassisId);

                // The freshly read product is not kept here; the update page receives the existing
                // physicalProduct field.
                await GetPhysicalProduct();

                App.FlashingLastPage = "Update";
                await Navigation.PushAsync(new SwdlUpdatePage(vdaProduct, activityScheduler, serviceFactory, physicalProduct, user, SWDLOperationType.Update, "", BtnUpdateSoftWare.Text));
                Working = false;

            }
            catch (Exception ex)
            {
                Working = false;
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        async void BtnReplaceHardware_Clicked(object sender, EventArgs e)
        {
            try
            {
                // This local shadows the field: the newly read product is passed first, and the
                // original field is passed separately as this.physicalProduct.
                Product physicalProduct = await GetPhysicalProduct();

                await Navigation.PushAsync(new ReplaceHardwarePage(physicalProduct, activityScheduler, serviceFactory, this.physicalProduct, user, SWDLOperationType.Replace));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        async void BtnKit_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Unlike the other handlers, a failure here shows no alert.
                await Navigation.PushAsync(new Programming.KIT.AccessoryKitPage(activityScheduler, serviceFactory, physicalProduct, vdaProduct, user, ""));
            }
            catch (Exception ex)
            {
            }
        }

        private async Task<Product> GetPhysicalProduct()
        {
            // The field itself is not changed; the returned product holds only the chassis id and
            // the nodes just read.
            Product physicalProduct = new Product(new ProductId(this.physicalProduct.ProductId.ChassisId));
            var nodes = await ReadNodesFromVehicle();

            foreach (var node in nodes)
            {
                physicalProduct.AddNode(node);
            }
            return physicalProduct;
        }

        private Task<List<Node>> ReadNodesFromVehicle()
        {
            // The work runs on the thread pool because it blocks on an AutoResetEvent until the
            // reader reports completion or an error.
            return Task.Run(() =>
            {
                var nodeReader = new NodeReader(activityScheduler, serviceFactory.Log, new List<NodeId>(), Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties.InProgramming);
                var nodes = new List<Node>();

                Exception exception = null;
                var autoReset = new AutoResetEvent(false);

                nodeReader.Observable.Subscribe(x =>
                {
                    // Each batch the observable emits is appended, so the result is every node
                    // from all batches in arrival order.
                    nodes.AddRange(x);
                }, ex =>
                {
                    exception = ex;
                    autoReset.Set();
                }, () =>
                {
                    autoReset.Set();
                });

                nodeReader.ExecuteAsync();



                // Waits until OnError or OnCompleted signals; if neither is ever raised, this call
                // does not return.
                autoReset.WaitOne();
                autoReset.Dispose();

                if (exception != null)
                {
                    // Throwing inside Task.Run faults the task, so awaiting callers receive this
                    // exception and the click handlers show its message.
                    throw exception;
                }

                return nodes;
            });
        }

        void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop runs once, for i = 1. For a stack of [Root, A, This], removing A leaves
            // [Root, This], and the PopAsync that follows returns to Root.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }

            Navigation.PopAsync();
        }
        /// <summary>
        /// Behaves the same as BackClicked and pops only the current page.
        /// </summary>
        async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

    }
}
