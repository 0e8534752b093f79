/*
 * A page that labels a routine with its code, caption and node, shows an editable integer input
 * when the routine carries one, and opens the precondition page with the same product, scheduler,
 * routine, node and user on start. The other buttons move back through the navigation stack.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Converters;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.InjectoreCutOut
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InjectoreCutOutTestRoutinePage : BasePage
    {
        readonly Routine routine;
        readonly Product _product;
        readonly IActivityScheduler activityScheduler;
        readonly Node node;
        StackLayout mainStack;
        public List<string> Parameters { get; set; }
        IRoutineExecutor routineExecutor;
        public List<String> StatusLines { get; set; } = new List<String>();
        int ij;
        public InjectoreCutOutTestRoutinePage(IServiceFactory serviceFactory, Product product,
            Product physicalProduct, IActivityScheduler activityScheduler, Routine routine, Node node, User user)
            : base(serviceFactory, product, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                this.routine = routine;
                this.activityScheduler = activityScheduler;
                this.node = node;
                _product = product;
                // For example, code "R1", caption "Cut out" and node 5 give "R1 Cut out on node
                // 5".
                routineLabel.Text = string.Format("{0} {1} on node {2}", routine.Code, routine.Caption, node.NodeId);
                // The entry is made visible only for integer scalar inputs, so other routines show
                // no input field.
                if (IsScalarRoutine())
                {
                    scalarValueEntry.IsVisible = true;
                    scalarValueEntry.Text = (routine.InputValue as Torronix.Apis.Domain.Parameters.Values.ScalarValue<int>)?.Value.ToString();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// True only when InputValue is a ScalarValue&lt;int&gt;; a null input or any other value
        /// type gives false.
        /// </summary>
        private bool IsScalarRoutine()
        {
            return (routine.InputValue as Torronix.Apis.Domain.Parameters.Values.ScalarValue<int>) != null;
        }
       


        private void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            // Start does not run the routine here; it pushes the precondition page with the same
            // objects.
            Navigation.PushAsync(new View.TestRoutins.InjectoreCutOut.InjectorCutOutPreConditionPage(serviceFactory, _product, physicalProduct, activityScheduler, routine, node, user));
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop runs once, removing the page just below this one. With a stack of [A, B,
            // this], B is removed and the pop then returns to A.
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
