/*
 * Shows the detail step of the compression and Jacob brake routine. The constructor stores the
 * scheduler and fills the routine label. Next pushes the precondition page with the same
 * scheduler, factory, products and user. Back and exit pop this page, and home removes the page
 * below before popping.
 */
using BeldaRen.Factory;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Acr.UserDialogs;

namespace BeldaRen.View.TestRoutins.CompressionAndJacobBrake
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionAndJacobBrakeTestDetail : BasePage
    {
        readonly IActivityScheduler activityScheduler;
        
        

        public CompressionAndJacobBrakeTestDetail(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            // The label text is fixed here rather than taken from a routine object.
            routineLabel.Text = "Compression/Jacob Brake Test EMS, 1.1.0";
        }

        // Click Event for back Button
        private async void BtnBackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        // Click Event for Home Button
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            for (int i = 1; i < 2; i++)
            {
                // The loop runs once (only i = 1), so with a stack of [Home, Menu, this] the
                // removal plus the pop below ends at [Home]; the stack needs at least two pages
                // for the Count - 2 index.
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            await Navigation.PopAsync();
        }
        // Click Event for Exit Button
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        void btnNext_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CompressionAndJacobBrakePrecodition(activityScheduler,serviceFactory, vdaProduct, physicalProduct, user));
        }
    }
}
