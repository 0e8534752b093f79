/*
 * Xamarin.Forms page that keeps the activity scheduler it is given and moves through the
 * navigation stack on button taps. Back and exit pop this page, home first removes the page
 * beneath it and then pops, and next pushes a FuelConsumptionButtonsPage.
 */
using System;
using BeldaRen.Factory;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelConsumptionDataTestPage : BeldaRen.Views.BasePage
    {
        private readonly IActivityScheduler activityScheduler;

        /// <summary>
        /// The base constructor takes the user before the physical product, unlike this
        /// constructor's parameter order.
        /// </summary>
        public FuelConsumptionDataTestPage(IActivityScheduler activityScheduler,
            IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Torronix.Apis.Security.Users.User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                this.InitializeComponent();
                this.activityScheduler = activityScheduler;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void BtnBackClicked(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The body runs once (only i = 1), removing the page at Count - 2, directly below this
            // one, so the following pop returns two pages back.
            for (int i = 1; i < 2; i++)
            {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            }
            this.Navigation.PopAsync();

        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private void btnNext_Clicked(object sender, EventArgs e)
        {
            // Hands on this page's scheduler and the base page's factory, products and user, so
            // the next page shares the same context.
            Navigation.PushAsync(new FuelConsumptionButtonsPage(this.activityScheduler, this.serviceFactory, this.vdaProduct, this.physicalProduct, this.user));
        }
    }
}
