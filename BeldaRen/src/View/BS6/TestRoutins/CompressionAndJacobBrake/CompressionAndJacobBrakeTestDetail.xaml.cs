/*
 * Shows the detail page for the compression and Jacob brake test. Next passes the scheduler,
 * service factory, both products, node and user to the precondition page. Back and Exit pop this
 * page, and Home first removes the page beneath it.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CompressionAndJacobBrake
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionAndJacobBrakeTestDetail : BasePage
    {
        /// <summary>
        /// Kept only so that it can be passed on, unchanged, to the precondition page.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        public CompressionAndJacobBrakeTestDetail(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Node node, Torronix.Apis.Security.Users.User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            this.node = node;
            this.routineLabel.Text = "Compression/Jacob Brake Test EMS, 1.1.0";
        }

        async void BtnBackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop runs once, for i = 1, and removes the page directly beneath this one, so
            // the pop then returns two levels up.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count-2]);
            }
            await Navigation.PopAsync();
        }

        async void BtnExitClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void btnNext_Clicked(object sender, EventArgs e)
        {
            // The push is not awaited, so this handler returns before the next page appears.
            this.Navigation.PushAsync(new CompressionAndJacobBrakePrecodition(this.activityScheduler, this.serviceFactory, this.vdaProduct, this.physicalProduct, this.node, this.user));
        }
    }
}
