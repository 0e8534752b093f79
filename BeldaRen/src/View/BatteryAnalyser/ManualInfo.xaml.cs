/*
 * Shows a page titled with the given next-page name, adding the job card's battery voltage in
 * parentheses when there is one, and binds it to a PreconditionViewModel that gets this page and
 * starts with its continue button on.
 */
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using BA = BeldaRen.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualInfo : ContentPage
    {
        private PreconditionViewModel viewModel;

        public ManualInfo(JobCardSession jobCardSession, string nextPageName, BAPreCondResult Precondition, int currProcessIndex)
        {
            InitializeComponent();
            Title = nextPageName;

            //Title with Battery Level 
            if (!string.IsNullOrEmpty(jobCardSession.battery_voltage))
            {
                // For example, title "Check" with voltage "12.6V" becomes "Check (12.6V)".
                Title = Title + " (" + jobCardSession.battery_voltage + ")";
            }

            BindingContext = viewModel = new PreconditionViewModel(this, jobCardSession, nextPageName, Precondition, currProcessIndex);
            // Set after construction, so this value replaces whatever the view model's constructor
            // left.
            viewModel.BtnContinueEnable = true;
        }
    }
}
