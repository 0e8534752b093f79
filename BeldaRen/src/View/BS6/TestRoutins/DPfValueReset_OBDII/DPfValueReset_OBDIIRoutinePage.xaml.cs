/*
 * Shows one routine's code, caption and target node. For routines whose input is an integer
 * scalar, it also reveals an entry prefilled with that value. Pressing start pushes the
 * precondition page with the same scheduler, factory, products, routine, node, user and parameter
 * list this page received, so the next step works on the same state. Back and exit pop this page,
 * while home goes back two levels.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Torronix.Apis.Domain.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.DPfValueReset_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPfValueReset_OBDIIRoutinePage : BasePage
    {
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        public List<string> StatusLines { get; set; } = new List<string>();
        private readonly Node node;
        public List<string> Parameters { get; set; }
        private StackLayout mainStack;
        /// <summary>
        /// Held only so it can be handed unchanged to the precondition page.
        /// </summary>
        List<Parameter> _products_list;
        public DPfValueReset_OBDIIRoutinePage(IActivityScheduler _activityScheduler , IServiceFactory serviceFactory,
                                        Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user, List<Parameter> products_list) 
                :base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            activityScheduler = _activityScheduler;
            node = _node;
            this._products_list = products_list;
            routineLabel.Text = $"{routine.Code} {routine.Caption} on node {node.NodeId}";

            // The entry's visibility is set only here, so it stays at its XAML default for any
            // other input type.
            if (IsScalarRoutine())
            {
                scalarValueEntry.IsVisible = true;
                scalarValueEntry.Text = (routine.InputValue as ScalarValue<int>)?.Value.ToString();
            }
        }



        private bool IsScalarRoutine() => routine.InputValue is ScalarValue<int>;

        private void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DPfValueResetPrecondition_OBDIIPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user,  _products_list));
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The body runs once, since i only takes the value 1. It removes the page just beneath
            // this one, so the pop below returns two levels back.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();


        }

        async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

    }
}
