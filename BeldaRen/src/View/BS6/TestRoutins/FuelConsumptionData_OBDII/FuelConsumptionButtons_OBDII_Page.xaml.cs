/*
 * Shows a menu page that leads into the fuel consumption test views. Two buttons push detail
 * pages, built from the same scheduler, factory, products and user this page was given. Back and
 * continue pop this page. Home and exit first drop the page beneath this one and then pop, so they
 * return two levels back.
 */
using BeldaRen.Factory;
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Views;
using Torronix.Apis.Security.Users;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelConsumptionButtons_OBDII_Page : BasePage
    {
        /// <summary>
        /// Kept only to pass on to the pages this menu opens; the base page receives the other
        /// constructor arguments.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        public FuelConsumptionButtons_OBDII_Page(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }
        async void BtnBackClicked(object sender, EventArgs e) => Navigation.PopAsync();
        async void BtnHomeClicked(object sender, EventArgs e)
        {
            // Runs once (i = 1 only). With stack [A, B, C, this], index Count - 2 is C, so C is
            // removed and the pop below lands on B.
            for (int i = 1; i < (2); i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        async void BtnExitClicked(object sender, EventArgs e)
        {
            // Same single pass as home: it removes the page under this one, so the pop returns two
            // levels back.
            for (int i = 1; i < (2); i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        /// <summary>
        /// The push is awaited, so the handler finishes only after the new page is on the stack.
        /// </summary>
        async void BtnLifeOfVehicle_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new LifeOfVehicle_OBDII.LifeOfVehicle_OBDII_Page(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        async void BtnServiceTrip_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ServiceTrip_OBDII.ServiceTrip_OBDII_Page(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        void BtnTripData_Clicked(object sender, EventArgs e) { }
        void BtnContinue_Clicked(object sender, EventArgs e) => Navigation.PopAsync();
    }
}
