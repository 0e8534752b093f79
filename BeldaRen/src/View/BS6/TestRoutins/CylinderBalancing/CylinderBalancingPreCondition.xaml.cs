/*
 * Code-behind for a five-item precondition checklist page. All five checkboxes share one handler,
 * which enables Next only when every box is ticked. Next pushes the cylinder balancing start page
 * and hands on this page's scheduler, service factory, products and user. Cancel and Back both pop
 * this page.
 */
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Factory;
using Torronix.Apis.Security.Users;
using Torronix.Apis.Domain.Products;


namespace BeldaRen.View.BS6.TestRoutins.CylinderBalancing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CylinderBalancingPreCondition : BeldaRen.Views.BasePage
    {
        /// <summary>
        /// Only kept so it can be passed on to the start page.
        /// </summary>
        readonly IActivityScheduler activityScheduler;
        public CylinderBalancingPreCondition(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }

        private async void CancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OkClicked(object sender, EventArgs e)
        {
            // Apart from the scheduler, these values are not declared here, so they come from
            // BasePage.
            await Navigation.PushAsync(new CylinderBalancingStart(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        /// <summary>
        /// Wired to all five checkboxes, and it re-reads all five on every change. So with four
        /// ticked and one cleared, Next stays disabled.
        /// </summary>
        private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if(CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked && CheckBox4.IsChecked && CheckBox5.IsChecked)
            {
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
