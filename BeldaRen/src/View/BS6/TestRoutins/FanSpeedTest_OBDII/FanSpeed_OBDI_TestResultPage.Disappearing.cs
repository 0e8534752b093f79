/*
 * Hooks the result page's disappearing event but adds nothing of its own, so leaving this screen
 * runs only the base page's handling.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.ProductCommunication.Scheduler;
using BeldaRen.Views;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    public partial class FanSpeed_OBDI_TestResultPage : BasePage
    {
        #region --- Event Handler ---

        protected override void OnDisappearing()
        {
            // Calling the base keeps whatever BasePage and Xamarin.Forms do when the page leaves
            // view.
            base.OnDisappearing();
        }

        #endregion 
    }
}
