/*
 * Start page for the compression and Jacob brake test, which keeps the activity scheduler it is
 * given and passes the other context to the base page. Its Back and Exit buttons pop it off the
 * navigation stack, and its test-drive button pushes the result page with that same scheduler and
 * context.
 */
using BeldaRen.Controls;
using BeldaRen.Factory;
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.CompressionAndJacobBrake
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionAndJacobBrakeStartTest : Views.BasePage
    {
        /// <summary>
        /// Only handed on to the result page; this page never calls it itself.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        public CompressionAndJacobBrakeStartTest(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, Torronix.Apis.Security.Users.User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }
        /// <summary>
        /// Back and Exit do the same thing: each pops this page and returns to the page that pushed
        /// it.
        /// </summary>
        async void BtnBackClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void BtnExitClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void BtnTestDrive_Clicked(object sender, EventArgs e)
        {            
			// The result page gets the stored scheduler and the context fields held by the base
			// page, so it works on the same products and user as this page.
			Navigation.PushAsync(new CompressionAndJacobBrakeResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }
        private void BtnStationaryTestBPD_Clicked(object sender, EventArgs e)
        {
        }

        private void BtnBigDosingTestCB_Clicked(object sender, EventArgs e)
        {

        }
    }
}
