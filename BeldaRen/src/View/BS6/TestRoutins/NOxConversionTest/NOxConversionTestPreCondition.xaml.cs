/*
 * Shows a Xamarin.Forms precondition page for the NOx conversion test that the user must confirm
 * before the test starts. The constructor stores the scheduler, routine and node. The OK button is
 * enabled only when all five checkboxes are checked. OK pushes the start page and passes it the
 * stored values along with the base page's factory, products and user. Cancel and Back pop this
 * page off the stack.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;

namespace BeldaRen.View.BS6.TestRoutins.NOxConversionTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NOxConversionTestPreCondition : BasePage
    {
        /// <summary>
        /// These three fields are only kept so they can be handed unchanged to
        /// NOxConversionTestStartPage.
        /// </summary>
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node _node;
        public NOxConversionTestPreCondition(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct,
            Routine _routine, Node node,User user) : base(serviceFactory, vdaProduct, user,physicalProduct)
        {
            try
            {
                InitializeComponent();
                routine = _routine;
                this.activityScheduler = activityScheduler;
                _node = node;

            }
            catch (Exception)
            {
                throw;
            }
        }
        async void CancelClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OkClicked(System.Object sender, System.EventArgs e)
        {
            // Pushing rather than replacing keeps this page below the start page, so popping from
            // there returns here.
            await Navigation.PushAsync(new NOxConversionTestStartPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, _node, user));
        }
        private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Each check change re-evaluates all five boxes, so clearing any one disables OK
            // again.
            if (CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked
                && CheckBox4.IsChecked && CheckBox5.IsChecked)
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
