/*
 * Sets up a Xamarin.Forms page whose constructor builds the title from the next page's name and
 * the session's battery voltage. It then passes every argument to a PidInfoViewModel, which
 * becomes the binding context. When the page disappears, the view model's IsReadContinue flag is
 * cleared.
 */
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using System.Collections.ObjectModel;
using Torronix.Apis.Logging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PidInfoPage : ContentPage
    {
        PidInfoViewModel viewModel;
        public PidInfoPage(JobCardSession jobCardSession, string nextPageName, BAPreCondResult Precondition, ObservableCollection<StepPid> PreConditionResultList, BAPreCondResult preconds, int currProcessIndex)
        {
            InitializeComponent();
            this.Title = nextPageName;
            // The voltage is added only when it is non-empty, so "Next" with "12.6V" becomes "Next
            // (12.6V)".
            if (!string.IsNullOrEmpty(jobCardSession.battery_voltage))
            {
                this.Title += " (" + jobCardSession.battery_voltage + ")";
            }
            BindingContext = viewModel = new PidInfoViewModel(this, jobCardSession, nextPageName, Precondition, PreConditionResultList, preconds, currProcessIndex);
        }

        protected override void OnDisappearing()
        {
            // Cleared each time the page leaves the screen, before the base handler runs.
            viewModel.IsReadContinue = false;
            base.OnDisappearing();
        }
    }
}
