/*
 * Shows a four-item precondition checklist before a DPF regeneration routine starts. The
 * constructor keeps the scheduler, routine and node so that OK can hand them, with the base page's
 * service factory, products and user, to the routine start page. OK is enabled only while all four
 * boxes are ticked; Cancel and Back pop this page.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.DPFRegeneration
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPFRegenerationPreCondition : BasePage
    {
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node _node;
        public DPFRegenerationPreCondition(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node node, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            _node = node;
        }

        private async void CancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void OkClicked(object sender, EventArgs e)
        {
            // Pushing rather than replacing keeps this page on the stack, so popping the start
            // page returns to the checklist.
            await Navigation.PushAsync(new DPFRegenerationRoutineStartPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, _node, user));
        }

        private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Re-evaluated on every change, so unticking any one box disables OK again.
            if (CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked && CheckBox4.IsChecked)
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
            this.Navigation.PopAsync();
        }
    }
}
