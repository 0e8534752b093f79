/*
 * Offers two ways to replace hardware, a blank or different ECU or the same ECU, and opens the
 * software update page in Replace mode for the chosen one. The constructor stores the products and
 * the activity scheduler that both click handlers pass on. Each handler sets App.FlashingLastPage
 * and then pushes SwdlUpdatePage with its own mode string. OnAppearing can disable the same-ECU
 * option based on a shared App value.
 */
using BeldaRen.Factory;
using BeldaRen.View.SwdlReplace;
using System;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Programming
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReplaceHardwarePage : Views.BasePage
    {

        #region private members

        /// <summary>The product in context</summary>
        private readonly Product product;

        /// <summary>The <see cref="IActivityScheduler"/> instance</summary>
        
        private readonly IActivityScheduler activityScheduler;



        #endregion

        #region constructor
        /// <summary>
        /// constructor for  Programming
        /// </summary>
        /// <param name="serviceFactory"></param>
        /// <param name="user"></param>
        public ReplaceHardwarePage(Product physicalProduct,IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product product, User user, SWDLOperationType operationType) : base(serviceFactory, product, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                this.product = product;
                this.physicalProduct = physicalProduct;
                this.activityScheduler = activityScheduler;
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void OnAppearing()
        {
            // Only this exact value disables the same-ECU button; any other value leaves both
            // buttons enabled.
            if (App.ChassisIdDiversion == "Blank_EcuAndDifferentChassisId")
            {
                BtnSameECU.IsEnabled = false;
            }
            base.OnAppearing();
        }
        #endregion


        #region private method
        private async void BtnBlankOrDifferentEcu_Clicked(object sender, EventArgs e)
        {
            // Set before the push, so the value is already in place when the update page is built.
            App.FlashingLastPage = "Replace";
            // Passes physicalProduct for both product arguments, the "BlankECU" mode string and
            // the button's own caption.
            await Navigation.PushAsync(new SwdlUpdatePage(physicalProduct, activityScheduler, serviceFactory, physicalProduct,user, SWDLOperationType.Replace, "BlankECU", BtnBlankOrDifferentEcu.Text));
        }

        private async void BtnSameECU_Clicked(object sender, EventArgs e)
        {
            App.FlashingLastPage = "Replace";
            // Same as the other handler except for the "ChassisId" mode string.
            await Navigation.PushAsync(new SwdlUpdatePage(physicalProduct, activityScheduler, serviceFactory, physicalProduct, user, SWDLOperationType.Replace, "ChassisId", BtnSameECU.Text));
        }
        #endregion
        private void BackClicked(object sender, EventArgs e)
        {
            // The task isn't awaited, so the handler returns before the pop completes.
            Navigation.PopAsync();
        }
    }
}
