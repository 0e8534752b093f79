/*
 * Shows a checklist of preconditions for the OBDII fan speed test and controls when the user may
 * move on to it. The OK button becomes enabled only while all eight checkboxes are ticked. OK then
 * opens the fan speed test detail page with this page's constructor inputs. Cancel and Back close
 * this page.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FanSpeedPreCondition_OBDII_Page : BasePage
    {
        /// <summary>
        /// The routine, scheduler and node are never used here; they are kept only to be handed on
        /// to the detail page.
        /// </summary>
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node _node;

        public FanSpeedPreCondition_OBDII_Page(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node node, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            _node = node;
        }

        private async void CancelClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void OkClicked(System.Object sender, System.EventArgs e)
        {
            // serviceFactory, vdaProduct, physicalProduct and user are read from BasePage, which
            // was given them in the constructor.
            await Navigation.PushAsync(new FanSpeedTestDetail_OBDII(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, _node,user));
        }

        void CheckBox1_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // Each change re-checks all eight boxes, not only the one that raised the event, so
            // unticking any box disables OK again.
            if (CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked && CheckBox4.IsChecked && CheckBox5.IsChecked && CheckBox6.IsChecked && CheckBox7.IsChecked && CheckBox8.IsChecked)
            {
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        void BackClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }



    }
}
