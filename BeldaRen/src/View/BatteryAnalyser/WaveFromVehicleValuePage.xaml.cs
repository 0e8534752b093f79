/*
 * Shows a vehicle voltage-wave chart for a job card session, passing the session and both step
 * lists to a view model that also serves as the binding context. When the view model raises
 * ProcessCompleted, the page scrolls its chart view to the end. While the view model reports a
 * running voltage wave, the hardware back button is ignored.
 */
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaveFromVehicleValuePage : ContentPage
    {
        WaveFromVehicleValueVM VM;
        public WaveFromVehicleValuePage(JobCardSession jobCardSession, ObservableCollection<StepPid> PreConditionResultList, ObservableCollection<StepPid> PidInfoList)
        {
            try
            {
                InitializeComponent();

                VM = new WaveFromVehicleValueVM(this, jobCardSession, PreConditionResultList, PidInfoList);
                BindingContext = VM;

                // Subscribed only after the view model exists.
                VM.ProcessCompleted += VM_ProcessCompleted;

                if (!string.IsNullOrEmpty(jobCardSession.battery_voltage))
                {
                    // The suffix is added only for a non-empty voltage; "12V" gives "Wave From
                    // Vehicle Value (12V)".
                    Title = $"Wave From Vehicle Value ({jobCardSession.battery_voltage})";
                }

                txtChassis.Text = "Chassis Id : " + jobCardSession.job_card.chasis_id;
            }
            catch (Exception) { throw; }
        }

        void VM_ProcessCompleted(object sender, EventArgs e)
        {
            // The scroll runs on the main thread, and any failure while scrolling is ignored.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await ChartScrollView.ScrollToAsync(lbl, ScrollToPosition.End, true);
                }
                catch (Exception) { }
            });

        }

        protected override bool OnBackButtonPressed()
        {
            if (VM.IsVoltageWaveRunning)
            {
                // Returning true marks the press as handled, so the page stays open while the wave
                // runs.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
