/*
 * Shows the routine's code, caption and target node id, and, when the routine takes an integer
 * scalar input, reveals an entry prefilled with that value. Starting the routine pushes a
 * precondition page that receives the same scheduler, factory, products, routine, node and user.
 * Back and exit each pop one page, while home drops two levels.
 */
using System;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.Desulpherization
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesulpherizationRoutinePage : BasePage
    {
        /// <summary>
        /// These fields are kept only to be handed unchanged to the precondition page.
        /// </summary>
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;

        public DesulpherizationRoutinePage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                routine = _routine;
                activityScheduler = _activityScheduler;
                node = _node;

                routineLabel.Text = $"{routine.Code} {routine.Caption} on node {node.NodeId}";
                if (IsScalarRoutine())
                {
                     // The entry stays hidden unless the check above passed, so the cast below
                     // runs only on an integer scalar input.
                     scalarValueEntry.IsVisible = true;
                    scalarValueEntry.Text = ((ScalarValue<int>)routine.InputValue)?.Value.ToString();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool IsScalarRoutine()
        {
            // An "as" cast gives null for any other input type and for a null input.
            return (routine.InputValue as ScalarValue<int>) != null;
        }
        private void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DesulpherizationPreconditionPage(activityScheduler, ServiceFactory, vdaProduct, physicalProduct, routine, node, User));
        }
            private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private async void BtnHomeClicked(object sender, EventArgs e)
        {

            // The loop body runs once, for i = 1.
            for (int i = 1; i < 2; i++)
            {
                // Removes the page just beneath this one. With four pages stacked, index 2 goes,
                // so the pop below lands on index 1, two levels back.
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
