using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.ProductCommunication.Scheduler;
using BeldaRen.Views;
using BeldaRen.Helpers;
using BeldaRen.Resource;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using ApciPlus;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FanSpeed_OBDI_TestResultPage : BasePage
    {
        public FanSpeed_OBDI_TestResultPage()
        {
            InitializeComponent();
            txtTitle.Text = Ressource.FanSpeed_OBDI.ToUpper();
        }

        #region --- Event Handler ---

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion 
    }
}
