/*
 * A Xamarin.Forms page that shows one routine for a node and, when the routine's input is an
 * integer scalar, makes an entry visible and fills it with that value. The constructor stores the
 * scheduler, routine and node. The start button passes them, with the base page's factory,
 * products and user, to a DPFRegenerationPreCondition page that it pushes. Back and exit pop this
 * page, while home first removes the page beneath it.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.DPFRegeneration
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPFRegenerationRoutinePage : BasePage
    {
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;


        public DPFRegenerationRoutinePage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Any exception here is caught and ignored, so the steps after the throw are skipped
            // and the page still opens.
            try
            {
                InitializeComponent();
                routine = _routine;
                activityScheduler = _activityScheduler;
                this.node = _node;
                routineLabel.Text = $"{routine.Code} {routine.Caption} on node {node.NodeId}";

                // Setup UI for routines that have input values (such as DPF regen routines).
                if (IsScalarRoutine())
                {
                    scalarValueEntry.IsVisible = true;
                    // The null-conditional yields null text if the cast fails, although
                    // IsScalarRoutine has already checked the type.
                    scalarValueEntry.Text = (routine.InputValue as ScalarValue<int>)?.Value.ToString();
                }
            }
            catch (Exception) // Just in case any bad programming slips into release
            {
            }
        }

        /// <summary>
        /// Returns false for a null input or any non-integer value type, which leaves the entry
        /// hidden.
        /// </summary>
        private bool IsScalarRoutine() => routine.InputValue is ScalarValue<int>;


        private void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DPFRegenerationPreCondition(this.activityScheduler, this.serviceFactory, this.vdaProduct, this.physicalProduct, this.routine, this.node, this.user));
        }

        void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop runs exactly once (i = 1) and removes the page below this one. For example,
            // a stack of [Main, List, This] becomes [Main, This], and the PopAsync then lands on
            // Main.
            for (var i = 1; i < 2; i++)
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
