/*
 * Shows a battery analyser precondition step titled with the next page name and, when set, the
 * session's battery voltage. The page creates its view model once, keeps it as the binding
 * context, clears its IsReadContinue flag when hidden, and ties the continue button's enabled
 * state to a checkbox.
 */
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using BeldaRen.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreconditionPage : ContentPage
    {
        PreconditionViewModel viewModel;
        public PreconditionPage(JobCardSession jobCardSession, string nextPageName, BAPreCondResult Precondition, int currProcessIndex)
        {
            InitializeComponent();
            this.Title = nextPageName;
            if (!String.IsNullOrEmpty(jobCardSession.battery_voltage))
            {
                // For example, the name "Check" with voltage "12V" gives "Check (12V)".
                this.Title = this.Title + " (" + jobCardSession.battery_voltage + ")";
            }
            this.BindingContext = viewModel = new PreconditionViewModel(this, jobCardSession, nextPageName, Precondition, currProcessIndex);
        }
        protected override void OnDisappearing()
        {
            viewModel.IsReadContinue = false;
            base.OnDisappearing();
        }
        private void Continue_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                // A sender that isn't a CheckBox makes the cast null, and the swallowed exception
                // leaves BtnContinueEnable unchanged.
                viewModel.BtnContinueEnable = (sender as CheckBox).IsChecked;
            }
            catch (Exception)
            {
            }
        }
    }
}
