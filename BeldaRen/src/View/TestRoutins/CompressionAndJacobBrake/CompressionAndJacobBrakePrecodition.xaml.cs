/*
 * Checklist page shown before the compression/Jacob brake test. Ok is enabled only while all five
 * checkboxes are ticked, and it pushes the start-test page with the same scheduler, products and
 * user. Cancel and back both pop this page.
 */
using BeldaRen.Factory;
using Torronix.Apis.Domain.Products;
using System;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Acr.UserDialogs;

namespace BeldaRen.View.TestRoutins.CompressionAndJacobBrake
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionAndJacobBrakePrecodition : BasePage
    {
        private readonly IActivityScheduler activityScheduler;

        public CompressionAndJacobBrakePrecodition(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user
            ) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }

        private async void CancelClicked(Object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OkClicked(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CompressionAndJacobBrakeStartTest(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        void CheckBox1_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // Checks all five boxes, not only the sender, so the result is the same whichever box
            // raised the event. Unticking any one box disables Ok again.
            if (CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked && CheckBox4.IsChecked && CheckBox5.IsChecked)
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
            // Unlike CancelClicked, this pop is not awaited.
            Navigation.PopAsync();
        }

    }
}
