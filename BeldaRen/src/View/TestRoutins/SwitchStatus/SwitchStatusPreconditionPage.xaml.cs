/*
 * Shows a checklist of five checkboxes that must all be ticked before a switch-status routine can
 * start. The checkbox handler enables the OK button only when every box is checked. OK pushes the
 * routine start page with this page's routine, scheduler, node and the base page's context. Cancel
 * and Back pop this page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace BeldaRen.View.TestRoutins.SwitchStatus
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchStatusPreconditionPage : BasePage
    {
        /// <summary>
        /// Set once in the constructor and used only to pass on to the start page.
        /// </summary>
        private readonly Routine routine;
        readonly Product _product;
        readonly IActivityScheduler activityScheduler;
        private readonly Node _node;

        public SwitchStatusPreconditionPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct,
           Product physicalProduct, Routine _routine, Node node, Torronix.Apis.Security.Users.User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.routine = _routine;
            this.activityScheduler = activityScheduler;
            this._node = node;
        }

        private async void CancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OkClicked(object sender, EventArgs e)
        {
            // serviceFactory, vdaProduct, physicalProduct and user come from BasePage.
            await Navigation.PushAsync(new SwitchStatusRoutineStartPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, _node, user));
        }

        private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Ticking four boxes leaves OK disabled, and unticking any box disables it again.
            if (CheckBox1.IsChecked == true && CheckBox2.IsChecked == true && CheckBox3.IsChecked == true && CheckBox4.IsChecked == true && CheckBox5.IsChecked == true)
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
            // Goes back one page, as CancelClicked does.
            Navigation.PopAsync();
        }
    }
}
