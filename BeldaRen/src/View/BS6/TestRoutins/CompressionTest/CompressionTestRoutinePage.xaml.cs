/*
 * Shows which routine will run on which node, fills in the routine's integer input value when it
 * has one, and hands every piece of context on to the precondition page when Start is pressed. The
 * other buttons only move back through the navigation stack.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CompressionTest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionTestRoutinePage : BasePage
    {
        private readonly Models.Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Torronix.Apis.Domain.Products.Node node;
        private StackLayout mainStack;
        public List<string> Parameters { get; set; }
        IRoutineExecutor routineExecutor;
        public List<string> StatusLines { get; set; } = new List<string>();
        int ij;

        public CompressionTestRoutinePage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, Models.Routine _routine, Torronix.Apis.Domain.Products.Node _node, Torronix.Apis.Security.Users.User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                routine = _routine;
                activityScheduler = _activityScheduler;
                node = _node;
                // For example, Code "C1", Caption "Compression" and NodeId 7 give "C1 Compression
                // on node 7".
                routineLabel.Text = $"{routine.Code} {routine.Caption} on node {node.NodeId}";
                // The entry stays hidden unless the input is a ScalarValue<int>, which also keeps
                // the cast below from failing.
                if (IsScalarRoutine())
                {
                    scalarValueEntry.IsVisible = true;
                    scalarValueEntry.Text = ((ScalarValue<int>)routine.InputValue)?.Value.ToString();
                }
            }
            catch (Exception)
            {
            }
        }

        private bool IsScalarRoutine()
        {
            return routine.InputValue is ScalarValue<int>;
        }

        /// <summary>
        /// The new page is pushed on top, so popping it returns here.
        /// </summary>
        void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CompressionPreConditionPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user));
        }

        void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// The loop runs once (i = 1 only) and removes the page below this one. The pop then skips
        /// back two levels: stack [A, B, this] becomes [A, this], then A.
        /// </summary>
        async void BtnHomeClicked(object s, EventArgs e)
        {
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        /// <summary>
        /// Pops only this page, as Back does.
        /// </summary>
        async void BtnExitClicked(object s, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
