/*
 * Starts a cylinder balancing run: the page keeps the activity scheduler it was built with and, on
 * a test-drive tap, pushes the result page with that scheduler plus the same factory, products and
 * user, while back and exit both pop this page.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CylinderBalancing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CylinderBalancingStart : BasePage
    {
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// The base constructor takes user before physicalProduct, unlike this constructor's own
        /// order.
        /// </summary>
        public CylinderBalancingStart(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }
        private async void BtnBackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BtnTestDrive_Clicked(object sender, System.EventArgs e)
        {
            // The result page receives this page's scheduler instance, and pushing keeps this page
            // underneath.
            await Navigation.PushAsync(new CylinderBalancingResult(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }
    }
}
