/*
 * A Xamarin.Forms page where the user picks a compression and Jacob brake test mode. The Drive and
 * Big Dosing buttons each set a test type string and push a CompressionAndJacobBrakeResultPage,
 * which gets the scheduler, products, node and user given to this page along with that string.
 * Back and Exit both return to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Factory;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;



namespace BeldaRen.View.BS6.TestRoutins.CompressionAndJacobBrake

{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionAndJacobBrakeStartTest : BasePage
    {
        /// <summary>
        /// Kept only to be passed on to the result page.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        private Node node;

        /// <summary>
        /// Set just before each push, so each result page gets the value chosen by the button that
        /// opened it.
        /// </summary>
        private string TestType = string.Empty;
        public CompressionAndJacobBrakeStartTest(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Node node, User user)
              : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();

            this.activityScheduler = activityScheduler;
            this.node = node;
        }

        /// <summary>
        /// Pops this page off the navigation stack, the same as Exit does.
        /// </summary>
        private async void BtnBackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void BtnTestDrive_Clicked(object sender, EventArgs e)
        {
            // Selects the drive test mode for the result page.
            TestType = "DriveTest";
            Navigation.PushAsync(new CompressionAndJacobBrakeResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, node, user, TestType));

        }

        private void BtnStationaryTestBPD_Clicked(object sender, EventArgs e)
        {

        }

        private void BtnBigDosingTestCB_Clicked(object sender, EventArgs e)
        {
            // Selects the engine-running mode for the result page.
            TestType = "EngineRunning";
            Navigation.PushAsync(new CompressionAndJacobBrakeResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, node, user, TestType));

        }
    }
}
