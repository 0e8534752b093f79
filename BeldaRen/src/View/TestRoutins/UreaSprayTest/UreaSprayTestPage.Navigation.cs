/*
 * Shows the start screen of a routine for one product node. The constructor keeps the scheduler,
 * routine and node, puts the node id in the label and, when the routine's input is an integer
 * scalar, shows that value in an entry. The start handler pushes a precondition page and passes it
 * the same scheduler, factory, products, routine, node and user. The back and exit handlers pop
 * this page, and the home handler also removes the page beneath it first.
 */
using System;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UreaSprayTestPage : BasePage
    {
        public UreaSprayTestPage(IActivityScheduler _activityScheduler,
                                                IServiceFactory serviceFactory,
                                                Product vdaProduct,
                                                Product physicalProduct,
                                                Routine _routine,
                                                Torronix.Apis.Domain.Products.Node _node,
                                                User user)
                                                : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                routine = _routine;
                activityScheduler = _activityScheduler;
                node = _node;
                routineLabel.Text = string.Format("SCR System Test on node {0}", node.NodeId);

                // Only integer scalar inputs reach the entry, so the cast on the next lines cannot
                // yield null here.
                if (IsScalarRoutine())
                {
                    scalarValueEntry.IsVisible = true;
                    scalarValueEntry.Text = (routine.InputValue as ScalarValue<int>)?.Value.ToString();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Torronix.Apis.Domain.Products.Node node;
        /// <summary>
        /// Other input types, such as non-integer scalars, make this false and skip the entry
        /// setup.
        /// </summary>
        private bool IsScalarRoutine() => routine.InputValue is ScalarValue<int>;

        private void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            // This page stays on the stack, so popping the precondition page returns here.
            Navigation.PushAsync(new UreaSprayPreconditionPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node,user));
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The body runs once (i = 1). With a stack [A, B, C, this], it removes C, and the pop
            // that follows leaves B on top.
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


    }
}
