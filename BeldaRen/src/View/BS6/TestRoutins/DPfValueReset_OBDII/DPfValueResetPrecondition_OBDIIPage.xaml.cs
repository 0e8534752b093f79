/*
 * Shows a precondition screen with three checkboxes that gates the start of the
 * DPfValueReset_OBDII routine. The constructor keeps the scheduler, factory, routine, node, user
 * and parameter list, and passes the two products to the base page. OK pushes the routine start
 * page with all of them unchanged. Cancel or Back pops this page.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.DPfValueReset_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPfValueResetPrecondition_OBDIIPage : BasePage
    {
        private Models.Routine _routine;
        private readonly IActivityScheduler _activityScheduler;
        private readonly IServiceFactory _serviceFactory;
        private readonly User _user;
        private readonly Node _node;
        private List<Parameter> _products_list = new List<Parameter>();
        /// <summary>
        /// The list passed in replaces the empty one set at the field, so _products_list holds
        /// whatever the caller supplied.
        /// </summary>
        public DPfValueResetPrecondition_OBDIIPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine routine, Node node, User user, List<Parameter> products_list) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            _routine = routine;
            _serviceFactory = serviceFactory;
            _activityScheduler = activityScheduler;
            _node = node;
            _user = user;
            _products_list = products_list;
        }

        private async void CancelClicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OkClicked(object sender, System.EventArgs e)
        {
            // This page stays on the navigation stack under the start page, so popping that page
            // returns here.
            await Navigation.PushAsync(new DPfValueReset_OBDIIRoutineStartPage(_activityScheduler, _serviceFactory, vdaProduct, physicalProduct, _routine, _node, _user, _products_list));
        }

        private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The rule reads all three boxes rather than e.Value, so the result is the same
            // whichever box raised the event. For example, boxes 1 and 2 enable OK, box 1 alone
            // does not, and box 3 alone does.
            if ((CheckBox1.IsChecked && CheckBox2.IsChecked) || CheckBox3.IsChecked)
            {
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        void BackClicked(object sender, System.EventArgs e)
        {
            // Unlike CancelClicked, the pop is not awaited, so this handler returns before
            // navigation completes.
            Navigation.PopAsync();
        }
    }
}
