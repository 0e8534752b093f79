/*
 * Shows alternator test results as three animated progress bars, binding the page to an
 * AlternatorTestViewModel built from the job card session, PID lists, precondition results and
 * process index. When the view model raises ProcessCompleted, the handler shows the button, marks
 * the page completed and animates the unloaded, loaded and ripple voltage bars from zero to the
 * measured values. Until then, OnAppearing runs a zero-range animation on the unloaded bar. All
 * these animations share the _animation field, which each finish callback sets back to null.
 */
using System;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlternatorTestPage : ContentPage
    {
        private Animation _animation;
        private AlternatorTestViewModel VM = null;
        /// <summary>
        /// Set once results arrive, so a later OnAppearing returns early and does not overwrite the
        /// bars.
        /// </summary>
        private bool _processCompleted;

        public AlternatorTestPage(JobCardSession jobCardSession, System.Collections.ObjectModel.ObservableCollection<StepPid> PreConditionResultList, System.Collections.ObjectModel.ObservableCollection<StepPid> PidInfoList, BAPreCondResult preconds, int currProcessIndex)
        {
            InitializeComponent();
            VM = new AlternatorTestViewModel(this, jobCardSession, PreConditionResultList, PidInfoList, preconds, currProcessIndex);

            BindingContext = VM;

            VM.ProcessCompleted += VM_ProcessCompleted;
            if (!string.IsNullOrEmpty(jobCardSession.battery_voltage))
            {
                // The voltage is added to the title only when the session carries a non-empty
                // value.
                Title = "Alternator Test (" + jobCardSession.battery_voltage + ")";
            }

            txtChassis.Text = "Chassis Id : "+ jobCardSession.job_card.chasis_id;
        }

        private void VM_ProcessCompleted(object sender, EventArgs e)
        {
            VM.IsBtnVisible = true;
            _processCompleted = true;

            if (_animation != null)
                UnloadedProgressBar.AbortAnimation("Percentage");

            _animation = new Animation((v) =>
            {
                if (v == 0)
                {
                    UnloadedProgressBar.Percentage = 0;
                }
                else
                {
                    // The bar's Percentage is the animated voltage over 30, so an unloaded voltage
                    // of 13.5 ends at 0.45.
                    UnloadedProgressBar.Percentage = (float)(v / 30);
                }
            }, 0, Convert.ToDouble(Convert.ToDecimal(VM.AlternatorTestModel.UnLoadedVoltage)), Easing.SinInOut);

            // Runs at 16 ms per frame for 2000 ms under the name "Percentage", the same name
            // AbortAnimation uses to stop it.
            _animation.Commit(UnloadedProgressBar, "Percentage", 16, 2000, null, (l, c) => _animation = null);

            if (_animation != null)
                LoadedProgressBar.AbortAnimation("Percentage");

            _animation = new Animation((v) =>
            {
                if (v == 0)
                {
                    LoadedProgressBar.Percentage = 0;
                }
                else
                {
                    LoadedProgressBar.Percentage = (float)(v / 30);
                }
            }, 0, Convert.ToDouble(Convert.ToDecimal(VM.AlternatorTestModel.LoadedVoltage)), Easing.SinInOut);

            _animation.Commit(LoadedProgressBar, "Percentage", 16, 2000, null, (l, c) => _animation = null);

            if (_animation != null)
                RippleProgressBar.AbortAnimation("Percentage");

            _animation = new Animation((v) =>
            {
                if (v == 0)
                {
                    RippleProgressBar.Percentage = 0;
                }
                else
                {
                    // The ripple value is divided by 1000, so 250 ends at 0.25. Its end value is
                    // first rounded to a whole number by Convert.ToInt32.
                    RippleProgressBar.Percentage = (float)(v / 1000);
                }
            }, 0, Convert.ToInt32(Convert.ToDecimal(VM.AlternatorTestModel.RippelVoltage)), Easing.SinInOut);

            _animation.Commit(RippleProgressBar, "Percentage", 16, 2000, null, (l, c) => _animation = null);

    }
    protected override void OnAppearing()
    {
      try
      {
        base.OnAppearing();
        if (_processCompleted)
          return;
        // Both ends are zero, so this animation holds the unloaded bar at zero.
        int actualVol = 0;
        int targetVol = 0;
        if (_animation != null)
          UnloadedProgressBar.AbortAnimation("Percentage");

        _animation = new Animation((v) =>
        {
          if (v == 0)
          {
            UnloadedProgressBar.Percentage = 0;
          }
          else
          {
            UnloadedProgressBar.Percentage = (float)(v / 100);
          }
        }, actualVol, targetVol, Easing.SinInOut);
        _animation.Commit(UnloadedProgressBar, "Percentage", 16, 2000, null, (l, c) => _animation = null);
      }
      catch (Exception)
      { }
    }
  }
}
