/*
 * Shows a page for vehicle parameter values, bound to a view model built from the page and the
 * given parameter list, with the job card's chassis id as a label. The hardware back button is
 * ignored while the view model reports playback or recording.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using BeldaRen.Model.ServerModels;
using BeldaRen.Model;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleParaValuePage : ContentPage
    {
        private VehicleParaValueViewModel viewModel;

        public VehicleParaValuePage(JobCardSession jobcard,ObservableCollection<VehicleParaModel> parameterList)
        {
            InitializeComponent();

            // The field is kept so OnBackButtonPressed can read the view model's state.
            BindingContext = viewModel = new VehicleParaValueViewModel(this, parameterList);
            // A null jobcard or job_card throws here.
            txtChassis.Text = "Chassis Id : " + jobcard.job_card.chasis_id;
        }

        protected override bool OnBackButtonPressed()
        {
            if (viewModel.IsPlaying || viewModel.IsRecording)
            {
                // Returning true marks the press as handled, so the page stays open.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }            
        }
    }
}
