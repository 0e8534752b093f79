/*
 * Shows the cylinder balancing routine's title and handles its navigation buttons. The constructor
 * keeps the scheduler and passes the product, user and service factory to the base page. Next
 * pushes the precondition page with that same context. Back and Exit each pop one page, while Home
 * goes back two.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Torronix.Apis.Security.Users;
using Torronix.Apis.Domain.Products;
using BeldaRen.Converters;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using System.Reactive;


namespace BeldaRen.View.BS6.TestRoutins.CylinderBalancing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CylinderBalancingTest : BasePage
    {
        readonly IActivityScheduler activityScheduler;
        public CylinderBalancingTest(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {

            // InitializeComponent creates routineLabel from the XAML, so it must run before the
            // label text is set.
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            routineLabel.Text = "Cylinder Balancing Test EMS, 1.1.0";
        }

        private async void BtnBackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BtnHomeClicked(Object sender, EventArgs e)
        {
            // The loop body runs once, for i = 1 only. With the stack [A, B, this], it removes B,
            // and the pop then lands on A. At least one page must sit below this one.
            for (var i = 1; i < 2; ++i)
            {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            await Navigation.PopAsync();
        }

        private async void BtnExitClicked(Object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void btnNext_Clicked(object sender, EventArgs e)
        {
           await Navigation.PushAsync(new CylinderBalancingPreCondition(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }
        
        
    }
}
