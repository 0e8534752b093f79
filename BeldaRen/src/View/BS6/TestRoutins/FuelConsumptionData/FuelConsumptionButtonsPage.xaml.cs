/*
 * Button menu for fuel consumption data that opens the life-of-vehicle and service-trip pages or
 * moves back through the navigation stack. The scheduler kept by the constructor and the factory,
 * products and user given to the base page are passed unchanged to each page it pushes.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using BeldaRen.Factory;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using BeldaRen.Views;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelConsumptionButtonsPage : BasePage
    {

        /// <summary>
        /// Kept only to hand on to the pages the buttons push.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        public FuelConsumptionButtonsPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;

        }

        private async void BtnBackClicked(Object sender, EventArgs e)
        {
            Navigation.PopAsync();
           
        }

        private async void BtnHomeClicked(Object sender, EventArgs e)
        {
            // The loop body runs once, for index 1, so it removes the page directly below this
            // one; e.g. with stack [A, B, this] it removes B and the pop lands on A. The stack
            // needs at least two pages.
            for (int index = 1; index < 2; index++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        private async void BtnExitClicked(Object sender, EventArgs e)
        {
            // Goes back two pages in the same way as Home.
            for (int index = 1; index < 2; index++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        private async void BtnLifeOfVehicle_Clicked(object sender, EventArgs e)
        {
            // Pushes on top of this page, so going back from the new page returns here.
            await Navigation.PushAsync(new LifeOfVehicle.LifeOfVehiclePage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        private async void BtnServiceTrip_Clicked(object sender, EventArgs e)
        {
             await Navigation.PushAsync(new ServiceTrip.ServiceTripPage( activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }


        private void BtnTripData_Clicked(object sender, EventArgs e)
        {

          
        }

        private void BtnContinue_Clicked(object sender, EventArgs e)
        {
            // Pops one page, as Back does.
            Navigation.PopAsync();
        }
    }
}
