/*
 * Keeps the activity scheduler it is given and, on next, pushes a fuel consumption buttons page
 * that gets that scheduler plus the same factory, products and user; back and exit pop this page,
 * while home first drops the page beneath it.
 */
using BeldaRen.Factory;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelConsumptionData_OBDII_TestPage : Views.BasePage
    {
        private readonly IActivityScheduler activityScheduler;

        public FuelConsumptionData_OBDII_TestPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory,Product vdaProduct,Product physicalProduct , User user)
    : base(serviceFactory, vdaProduct,user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                this.activityScheduler = activityScheduler;
            }
            catch (System.Exception)
            {
            }
            
        }

        /// <summary>
        /// PopAsync is not awaited, so the handler returns before the page has left the stack.
        /// </summary>
        async void BtnBackClicked(object sender, System.EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        async void BtnHomeClicked(object sender, System.EventArgs e)
        {
            // The body runs once, for i equal to 1; with stack [A, B, this] it removes B and the
            // pop then returns to A.
            for (int i = 1; i < 2; i++)
            {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            }
            this.Navigation.PopAsync();

        }

        async void BtnExitClicked(object sender, System.EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private void btnNext_Clicked(object sender, System.EventArgs e)
        {
            this.Navigation.PushAsync(new FuelConsumptionButtons_OBDII_Page(this.activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }
    }
}
