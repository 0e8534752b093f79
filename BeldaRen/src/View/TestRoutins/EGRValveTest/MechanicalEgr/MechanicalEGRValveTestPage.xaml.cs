/*
 * Xamarin.Forms page that introduces a mechanical EGR valve routine for one node and routes the
 * user onward or back. The constructor shows a title built from the node name and ID. It also
 * shows an input box pre-filled with the routine's value when that value is an integer scalar. The
 * start button passes the page's stored scheduler, factory, products, routine, node and user to
 * the precondition page.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.EGRValveTest.MechanicalEgr
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MechanicalEGRValveTestPage : BasePage
    {
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        public List<string> Parameters { get; set; }
        public List<string> StatusLines { get; set; } = new List<string>();
        private List<Parameter> _products_list;
        public MechanicalEGRValveTestPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user, string NodeName)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            node = _node;
            // The node argument must not be null, because its NodeId is read here.
            routineLabel.Text = string.Format("Mechanical EGR Valve Test {0}, {1}", NodeName, node.NodeId);
            if (IsScalarRoutine())
            {
                scalarValueEntry.IsVisible = true;
                // IsScalarRoutine has just confirmed the cast, so the text is that integer as a
                // string.
                scalarValueEntry.Text = (routine.InputValue as ScalarValue<int>)?.Value.ToString();
            }
        }

        private bool IsScalarRoutine()
        {
            return routine.InputValue is ScalarValue<int>;
        }
        private void startRoutineButton_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new MechanicalEGRValvePreConditionPage(
                activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, _products_list));
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // Runs twice, each time removing the page just below the top. For a stack [A,B,C,D]
            // this leaves [A,D], and the pop then lands on A, three pages back. The stack needs at
            // least four pages.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            // Runs once. For a stack [A,B,C] this leaves [A,C], and the pop lands on A, two pages
            // back.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
