/*
 * Shows a routine's code, caption and target node, plus an entry prefilled with the routine's
 * input when that input is an integer scalar. The start button opens the precondition page and
 * passes on the scheduler, products, routine, node and user this page received. Back and exit pop
 * this page, while home first removes the page beneath it and so goes back two levels.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.BS6.TestRoutins;
using BeldaRen.Views;
using Rg.Plugins.Popup.Extensions;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FanSpeedTestRoutine_OBDII_Page : BasePage
    {
        private readonly Routine routine;

        /// <summary>
        /// The scheduler and node are kept only to pass on to the precondition page.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        private StackLayout mainStack;
        private IRoutineExecutor routineExecutor;
        int ij;
        public List<string> Parameters { get; set; }
        public List<string> StatusLines { get; set; } = new List<string>();
        public FanSpeedTestRoutine_OBDII_Page(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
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
                    scalarValueEntry.IsVisible = true;
                    // The cast cannot fail because IsScalarRoutine has just confirmed the type, so
                    // the entry shows the integer as text.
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
            return routine.InputValue is ScalarValue<int>;
        }

        /// <summary>
        /// The routine is not run on this page; the next page receives the same inputs.
        /// </summary>
        private void startRoutineButton_Clicked(object sender, EventArgs e)
        {            
                Navigation.PushAsync(new FanSpeedPreCondition_OBDII_Page(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user));
        }
        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The body runs once, because i only takes the value 1. For a stack [A, B, this],
            // index Count - 2 is B, so after the removal and the pop the user is on A. The stack
            // must hold at least two pages.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                
            }
            Navigation.PopAsync();
        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
             // Pops only this page, the same as back.
             Navigation.PopAsync();
        }
    }
}
