/*
 * Shows an engine speed data reset routine for one node and lets the user continue to the
 * precondition page or leave. The constructor keeps the scheduler, routine, node and parameter
 * list, and the start handler passes them unchanged to the next page. An integer input field
 * appears only when the routine's input is an integer scalar. Home goes back two levels, while
 * Back and Exit go back one.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Security.Users;
using BeldaRen.Views;

namespace BeldaRen.View.TestRoutins.EngineSpeedReset
{
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineSpeedResetRoutinePage : BasePage
    {
        private readonly Models.Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Torronix.Apis.Domain.Products.Node node;
        public List<string> Parameters { get; set; }
        public List<string> StatusLines { get; set; } = new List<string>();
        /// <summary>
        /// Kept only so it can be passed on to the precondition page.
        /// </summary>
        private List<Parameter> _products_list;


        public EngineSpeedResetRoutinePage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Models.Routine _routine, Torronix.Apis.Domain.Products.Node _node, User user, List<Parameter> products_list)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Exceptions are written to debug output and then rethrown, so a failed construction
            // still fails for the caller.
            try
            {
                InitializeComponent();
                routine = _routine;
                activityScheduler = _activityScheduler;
                node = _node;
                 _products_list = products_list;
                routineLabel.Text = string.Format("Engine Speed Data Reset {0}", node.NodeId);

                // The entry stays hidden unless the input is a ScalarValue<int>, so the cast below
                // then always succeeds.
                if (IsScalarRoutine())
                {
                    scalarValueEntry.IsVisible = true;
                    scalarValueEntry.Text = (routine.InputValue as ScalarValue<int>)?.Value.ToString();
                }

            }
            catch (Exception e) { System.Diagnostics.Debug.WriteLine(e); throw; }
        }

        bool IsScalarRoutine()
        {
            return routine.InputValue is ScalarValue<int>;
        }

        private void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new EngineSpeedResetPreConditionPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user,_products_list));
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop body runs once, for i = 1 only.
            for (int i = 1; i < 2; i++)
            {
                // Removes the page directly beneath this one, then the pop below drops this page:
                // with a stack of [A, B, this], the result is [A].
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            // Pops only this page, the same as the Back handler.
            Navigation.PopAsync();
        }
    }
}
