/*
 * Shows the diagnostic routines available for the connected product and opens an execution page
 * for the tapped one. The constructor starts LoadRoutines without awaiting it. LoadRoutines
 * queries an online data source through a client adapter for each node that has an Msw module,
 * turns each definition into a Routine tagged with that node's id, and binds the combined list to
 * the ListView. Working is raised during the load, and any failure is logged and shown as an
 * alert. A tap finds the routine's node by NodeId and pushes RoutineExecutionPage with the shared
 * scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApciOnlineStorageClientData;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ModuleType = Torronix.Apis.Domain.Products.ModuleType;

namespace BeldaRen.View.RoutineList
{
    /// <summary>
    /// The routines that the online storage defines for the nodes of the connected vehicle; a
    /// tapped one opens the page that runs it on its node.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoutineListPage : BasePage
    {
        private readonly IActivityScheduler activityScheduler;

        public RoutineListPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            LoadRoutines();
        }

        private async void LoadRoutines()
        {
            try
            {
                Working = true;
                // The whole query, including the per-node definition lookups, runs inside Task.Run
                // off the UI thread. Only the finished list is assigned to ItemsSource after the
                // await.
                var source = new OnlineDataSource(new ClientAdapter(serviceFactory.Log, serviceFactory.PingAccessGateway, null, physicalProduct.ProductId));
                // The storage finds a node's routines by the part number of its main software.
                routineList.ItemsSource = await Task.Run(() => physicalProduct.Nodes
                    .Where(node => node.GetModulesByType(ModuleType.Msw).Any())
                    .SelectMany(node => source.GetDefinitions(FilterExpression<ITestFilter>.True(), new Tea2PlusNode(node.GetModulesByType(ModuleType.Msw).First().PartNumber, null, node.PhysicalAddress))
                        .Select(definition => new Routine { Code = definition.Key, Caption = definition.Value.Caption?.DefaultValue, NodeId = node.NodeId, ParameterToMonitor = new Dictionary<NodeId, List<string>>() }))
                    .ToList());
            }
            catch (Exception ex)
            {
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine list error", ex.Message, "OK");
            }
            finally
            {
                // Reset in finally so the busy indicator clears after both success and failure.
                Working = false;
            }
        }

        private async void RoutineList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var routine = (Routine)e.Item;
            // Each routine carries the NodeId of the physical product's node it was built from, so
            // First looks up that same node here.
            await Navigation.PushAsync(new RoutineExecutionPage(serviceFactory, vdaProduct, physicalProduct, activityScheduler, routine, physicalProduct.Nodes.First(node => node.NodeId.Equals(routine.NodeId)), user));
        }
    }
}
