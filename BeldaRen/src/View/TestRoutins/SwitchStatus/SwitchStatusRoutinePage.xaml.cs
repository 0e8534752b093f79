/*
 * Shows a Xamarin.Forms page for starting a switch-status routine. The constructor loads the XAML,
 * keeps the activity scheduler and passes the factory, products and user to BasePage. The start
 * button hands these, with the routine and node fields, to a SwitchStatusPreconditionPage. The
 * back, exit and home handlers pop pages from the navigation stack.
 */
using System;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using BeldaRen.Factory;
using BeldaRen.Models;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Views;
using System.Runtime.CompilerServices;
using Torronix.Apis.Domain.Parameters.Values;

namespace BeldaRen.View.TestRoutins.SwitchStatus
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchStatusRoutinePage : BasePage
    {

        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;

        public  SwitchStatusRoutinePage(IActivityScheduler _activityScheduler,IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                // Any exception raised here or by the assignment goes to the catch below, which
                // rethrows it unchanged.
                InitializeComponent();
                activityScheduler = _activityScheduler;

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private bool IsScalarRoutine()
        {
            // Is true when InputValue is a ScalarValue<int> or a type derived from it; other value
            // types give false.
            return routine.InputValue is ScalarValue<int>;
        }
        void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            var page = new SwitchStatusPreconditionPage(activityScheduler,serviceFactory, vdaProduct, physicalProduct, routine, node, user);
            
            Navigation.PushAsync(page);
        }
        void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop body runs once, since i only takes the value 1, and removes the page just
            // beneath this one. The pop then removes this page, so a stack [A, B, this] ends at A.
            // The stack needs at least two pages, or Count - 2 is out of range.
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
