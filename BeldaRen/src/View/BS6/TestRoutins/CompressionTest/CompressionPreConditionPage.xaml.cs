/*
 * Code-behind for the compression-test pre-condition page, where one shared handler enables Next
 * only when all eight checkboxes are ticked. The constructor keeps the scheduler, routine and node
 * and passes the factory, products and user to the base page. OkClicked later forwards all of
 * these to CompressionTestDetail. Cancel and the back arrow both pop this page.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Models;
using Torronix.Apis.Domain.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using BeldaRen.Views;

namespace BeldaRen.View.BS6.TestRoutins.CompressionTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionPreConditionPage : BasePage
    {
        /// <summary>
        /// Nothing on this page reads these fields. OkClicked passes them unchanged to the detail
        /// page.
        /// </summary>
        readonly Routine routine;
        readonly IActivityScheduler activityScheduler;
        readonly Node _node;

        #region Constructor
        public CompressionPreConditionPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine ,Node node , User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Builds the XAML tree, which creates CheckBox1 to CheckBox8 and btnOk for the handler
            // to read.
            InitializeComponent();
            
            routine = _routine;
            this.activityScheduler = activityScheduler;
            _node = node;


        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// EventHandler for click event of cancel button
        /// closes the current page and returns to the previous page
        /// </summary>
        private async void CancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// EventHandler for click event of ok button
        /// navigates to the next page to start the routine
        /// </summary>
        private async void OkClicked(object sender, EventArgs e)
        {         
            await Navigation.PushAsync(new CompressionTestDetail(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, _node, user));            
        }

        private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Every change rechecks all eight boxes, so unticking any one disables Next again. For
            // example, clearing box 5 after all eight were ticked makes this false.
            if (CheckBox1.IsChecked == true && CheckBox2.IsChecked == true && CheckBox3.IsChecked == true && CheckBox4.IsChecked == true && CheckBox5.IsChecked == true && CheckBox6.IsChecked == true && CheckBox7.IsChecked == true && CheckBox8.IsChecked == true)
            {
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        // Navigation backward on Clicking back button
        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        #endregion
    }
}
