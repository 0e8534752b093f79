/*
 * Takes a kit number typed by the user and opens the product programming page for that kit,
 * handing on the scheduler, service factory, products and user this page was built with.
 * InitializeComponent runs first in the constructor so that KitInput exists before the click
 * handlers read it.
 */
using System;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Programming.KIT
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessoryKitPage : Views.BasePage
    {
        private string EcuType = string.Empty;
        private readonly IActivityScheduler activityScheduler;

        public AccessoryKitPage(IActivityScheduler activityScheduler, Factory.IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product physicalProduct, Torronix.Apis.Domain.Products.Product product, Torronix.Apis.Security.Users.User user, string ECUType) : base(serviceFactory, product, user, physicalProduct)
        {
            InitializeComponent();
            this.EcuType = ECUType;
            this.Title = "Accessory Kit";
            this.activityScheduler = activityScheduler;
        }

        private async void KitButton_Clicked(object sender, EventArgs e)
        {

            var KitOperationDefinition = new KitOperationDefinition(KitInput.Text);
            // The header uses the KitNumber held by the definition rather than the raw input text.
            var header = $"Program Kit {KitOperationDefinition.KitNumber}";
            bool IsVinRequired = false;
            // The page is pushed onto the stack, so going back from programming returns here.
            await Navigation.PushAsync(new SwdlReplace.ProductProgrammingPage(activityScheduler, this.ServiceFactory, this.physicalProduct, this.vdaProduct, KitOperationDefinition, header, false, this.user, "Accessory Kit", IsVinRequired, ""));

        }
        private void BackClicked(object sender, EventArgs e)
        {

            Navigation.PopAsync();
        }

    }
}
