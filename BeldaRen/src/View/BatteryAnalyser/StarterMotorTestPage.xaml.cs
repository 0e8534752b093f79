/*
 * Runs the starter motor test screen. The constructor builds a StarterMotorTestViewModel from the
 * job card session, precondition results, PID list and current process index, then binds the page
 * to it. It also fills the title and chassis label from the session. The view model drives the
 * test, and the page subscribes to its completion event and reads its wave flag when back is
 * pressed.
 */
using System;
using System.Collections.ObjectModel;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using BeldaRen.Model.ServerModels;
using BeldaRen.Model;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class StarterMotorTestPage : ContentPage
    {
        StarterMotorTestViewModel VM; 
        public StarterMotorTestPage(JobCardSession jobCardSession, ObservableCollection<StepPid> PreConditionResultList, 
            ObservableCollection<StepPid> PidInfoList, BAPreCondResult preconds, int currProcessIndex)
        {
            try
            {
                InitializeComponent();
                VM = new StarterMotorTestViewModel(this, jobCardSession, PreConditionResultList, PidInfoList, preconds, currProcessIndex);
                BindingContext = VM;
                VM.ProcessCompleted += VM_ProcessCompleted;
                // The voltage is added to the title only when set, so "12V" gives "Starter Motor
                // Test (12V)"; otherwise the title is left unchanged.
                if (!string.IsNullOrEmpty(jobCardSession.battery_voltage))
                {
                    Title = "Starter Motor Test (" + jobCardSession.battery_voltage + ")";
                }
                txtChassis.Text = "Chassis Id : " + jobCardSession.job_card.chasis_id;
            }
            catch (Exception)
            {
            }
        }

        private void VM_ProcessCompleted(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {

            });
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page cannot be left while
            // the voltage wave is running; otherwise default navigation applies.
            if (VM.IsVoltageWaveRunning)
                return true;
            else
                return base.OnBackButtonPressed();
        }
    }
}
