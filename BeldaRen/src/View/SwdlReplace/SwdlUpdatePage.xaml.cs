/*
 * Lets the user pick one controller of the physical product and start a software update or replace
 * on it. The constructor turns each of the product's nodes into an unselected SelectableData entry
 * with a short display name and binds that list to NodeList. Toggling a row's switch keeps the
 * selection to one name and enables the action button only while something is selected. The action
 * button reads the selection, stores it on App, and pushes either ProductProgrammingPage or
 * SwdlReplacePage, depending on OperationType and the ECU type string given at construction.
 */
using Torronix.Apis.Security.Users;
using BeldaRen.Factory;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Domain.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Models;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;

namespace BeldaRen.View.SwdlReplace
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwdlUpdatePage : BasePage
    {
        private readonly Product product;
        /// <summary>
        /// Passed on to every page this one pushes.
        /// </summary>
        readonly IActivityScheduler activityScheduler;

        public SWDLOperationType OperationType { get; private set; }

        /// <summary>
        /// Compared against "BlankECU" and "ChassisId" when choosing which page to open for a
        /// replace.
        /// </summary>
        string EcuType = string.Empty;

        public SwdlUpdatePage(Product vdaProduct, IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product physicalProduct, User user, SWDLOperationType operationType, string ECUType, string title) : base(serviceFactory, vdaProduct, user: user, physicalProduct: physicalProduct)
        {
            try
            {
                InitializeComponent();
                this.physicalProduct = physicalProduct;
                this.activityScheduler = activityScheduler;
                // The page is its own binding context, so XAML bindings resolve against Nodes and
                // OperationType on this instance.
                BindingContext = this;
                EcuType = ECUType;
                txtTitle.Text = title;
                Working = false;
                switch (operationType)
                {
                    // Only an update relabels the button with the page title; any other operation
                    // keeps the label set in XAML.
                    case SWDLOperationType.Update:
                        updateNodesButton.Text = title;
                        break;
                }

                Nodes = new List<SelectableData<Node>>();

                foreach (Node node in physicalProduct.Nodes)
                {
                    string ecu = App.MismatchECU.FirstOrDefault();
                    SelectableData<Node> temp = new SelectableData<Node>();
                    // Both branches build the same entry: the node, unselected, with a display
                    // name looked up from its node id.
                    if (ECUType == "BlankECU")
                    {
                        temp.Data = node;
                        temp.Selected = false;

                        // Ids are matched as exact strings, so "(1.1.0)" gives "EMS" and any id
                        // not listed gives "NA".
                        switch (node.NodeId.Id)
                        {
                            case "(1.1.0)":
                                temp.NodeRepresentName = "EMS";
                                break;
                            case "(6.2.0)":
                                temp.NodeRepresentName = "IECU";
                                break;
                            case "(2.1.0)":
                                temp.NodeRepresentName = "ACM";
                                break;
                            case "(12.1.0)":
                                temp.NodeRepresentName = "TGW2";
                                break;
                            default:
                                temp.NodeRepresentName = "NA";
                                break;
                        }
                        Nodes.Add(temp);
                    }
                    else
                    {
                        temp.Data = node;
                        temp.Selected = false;
                        switch (node.NodeId.Id)
                        {
                            case "(1.1.0)":
                                temp.NodeRepresentName = "EMS";
                                break;
                            case "(6.2.0)":
                                temp.NodeRepresentName = "IECU";
                                break;
                            case "(2.1.0)":
                                temp.NodeRepresentName = "ACM";
                                break;
                            case "(12.1.0)":
                                temp.NodeRepresentName = "TGW2";
                                break;
                            default:
                                temp.NodeRepresentName = "NA";
                                break;
                        }
                        Nodes.Add(temp);
                    }
                }

                // Set after the list is built, and raised by hand because the private setter sends
                // no change notice to the bound view.
                OperationType = operationType;
                OnPropertyChanged(nameof(OperationType));
                NodeList.ItemsSource = Nodes;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Entries follow the order of physicalProduct.Nodes; the Selected flags are what the
        /// toggle and button handlers read.
        /// </summary>
        public List<SelectableData<Node>> Nodes { get; }

        async void UpdateNodesButton_OnClicked(object sender, EventArgs e)
        {
            try { 
            string operationDescription = string.Empty;
            // The three queries walk Nodes in the same order, so nodes, names and ids line up by
            // position.
            List<Node> selectedNodes = Nodes.Where(data => data.Selected).Select(data => data.Data).ToList();

            var listECUS = Nodes.Where(data => data.Selected).Select(data => data.NodeRepresentName).ToList();
            var selectedNodeIds = Nodes.Where(data => data.Selected).Select(data => data.Data.NodeId.Id).ToList();
            string listNodeid = string.Join(", ", selectedNodeIds.Select(node => node));
            string listECU = string.Join(", ", listECUS.Select(node => node));
            // With EMS (1.1.0) and ACM (2.1.0) selected, this gives "Update EMS, ACM (1.1.0),
            // (2.1.0)".
            operationDescription = "Update " + listECU + " " + listNodeid;
            // The unit picked is the one the flash record names.
            App.ecu = listECU;
            // App is updated before the empty-selection check below, so an empty selection still
            // writes an empty name and a null id.
            App.ecu_id = selectedNodeIds.FirstOrDefault();
            if (selectedNodes.Count == 0)
            {
                // Stops here, so no operation or page is created without a node.
                await DisplayAlert("Error", $"You have not selected any nodes. Select node(s) and press {OperationType} again.", "OK");
                return;
            }

            try
            {
                bool SwdlFlag_reco = false;

                switch (OperationType)
                {
                    case SWDLOperationType.Update:
                            // The user's answer is passed both into the operation definition and
                            // to the programming page.
                            SwdlFlag_reco = await DisplayAlert("Recovery", "Would you like to run programming with recovery mode enabled?", "Yes", "No");
                            UpdateOperationDefinition updateOperationDefinition = new UpdateOperationDefinition(selectedNodes, SwdlFlag_reco);
                            await Navigation.PushAsync(new ProductProgrammingPage(activityScheduler, ServiceFactory, VdaProduct, physicalProduct, updateOperationDefinition, operationDescription, SwdlFlag_reco, User, txtTitle.Text, isCached: false, ECUType: EcuType));
                           break;
                }

                // A replace on a blank ECU takes only the first selected node and always passes
                // true for the recovery flag; its description replaces the one built above.
                if (OperationType == SWDLOperationType.Replace && EcuType == "BlankECU")
                {
                        ReplaceOperationDefinition replaceOperationDefinition = new ReplaceOperationDefinition(selectedNodes.FirstOrDefault(), null);
                        operationDescription = $"Replace node nodes";
                        await Navigation.PushAsync(new ProductProgrammingPage(activityScheduler, ServiceFactory, VdaProduct, physicalProduct, replaceOperationDefinition, operationDescription, true, User, txtTitle.Text, isCached: false, ECUType: EcuType));
                    }
                    else if (OperationType == SWDLOperationType.Replace && EcuType == "ChassisId")
                {
                    // For a chassis id replace, the next step moves to SwdlReplacePage, which
                    // keeps the "Update …" description built above. Any other pair of operation
                    // and ECU type pushes nothing.
                    await Navigation.PushAsync(new SwdlReplacePage(selectedNodes.FirstOrDefault(), activityScheduler, ServiceFactory, VdaProduct, physicalProduct, User, OperationType, EcuType, operationDescription));

                }
            }
            catch (Exception ex)
            {
                        // Shows the exception message and stack trace to the user; the call is not
                        // awaited, so the handler returns while the alert is still open.
                        DisplayAlert("Error", ex.Message + " \n\n " + ex.StackTrace + ".", "OK");
                    }
        }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs when a row's switch changes and enforces a single selected name.
        /// </summary>
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                Xamarin.Forms.Switch sw = sender as Xamarin.Forms.Switch;

                // Finds the row's name label by walking up to the switch's parent Grid and down to
                // the first child of its first StackLayout; this depends on the item template
                // keeping that layout.
                Xamarin.Forms.Label _nodeLabel = ((Xamarin.Forms.StackLayout)((Xamarin.Forms.Grid)sw.Parent).Children[0]).Children[0] as Xamarin.Forms.Label;

                foreach (var item in Nodes)
                {
                    // Only switching on clears the other rows. Rows with the same display name as
                    // the toggled one, such as two "NA" nodes, keep their state.
                    if (sw.IsToggled)
                    {
                        if (item.NodeRepresentName == _nodeLabel.Text)
                            continue;
                        else item.Selected = false;
                    }
                }
                // The button is enabled only while at least one entry is selected, whichever way
                // the switch moved.
                if (Nodes.FirstOrDefault(x => x.Selected == true) == null)
                {
                    updateNodesButton.IsEnabled = false;
                }
                else
                {
                    updateNodesButton.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        void BackClicked(object sender, EventArgs e)
        {
            // Pops one page only when App.FlashingLastPage is "Update" or "Replace"; for any other
            // value the button does nothing.
            if (App.FlashingLastPage == "Update")
            {
                Navigation.PopAsync();
            }
            else if (App.FlashingLastPage == "Replace")
            {
                Navigation.PopAsync();
            }
        }

        async void BtnHomeClicked(object sender, System.EventArgs e)
        {
            // The loop body runs once, for i equal to 1, removing the page directly beneath this
            // one.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            // After that removal, popping returns two levels back in the navigation stack.
            Navigation.PopAsync();
        }

        async void BtnExitClicked(object sender, System.EventArgs e)
        {
            // Goes back one page, the same as a plain back navigation.
            Navigation.PopAsync();
        }


    }
}
