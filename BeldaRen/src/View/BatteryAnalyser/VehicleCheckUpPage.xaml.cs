/*
 * Sets up the vehicle check-up screen for one job card session: a view model built from this page
 * and the session becomes the binding context, and the title shows the battery voltage when it is
 * known.
 */
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleCheckUpPage : ContentPage
    {
        VehicleCheckUpViewModel VM;

        public VehicleCheckUpPage(JobCardSession jobCardSession)
        {
            InitializeComponent();
            VM = new VehicleCheckUpViewModel(this,jobCardSession);
            BindingContext = VM;


            // A null or empty voltage keeps the title set by the XAML; otherwise, a voltage of
            // "12.4" gives "Vehicle Check Up (12.4)".
            if (!string.IsNullOrEmpty(jobCardSession.battery_voltage))
            {
                Title = "Vehicle Check Up" + " (" + jobCardSession.battery_voltage + ")";
            }
        }
    }
}
