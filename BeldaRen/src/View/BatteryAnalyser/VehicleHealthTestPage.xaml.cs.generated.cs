/*
 * Sets up a Xamarin.Forms page for a job card session: builds its view model from the page and
 * session, binds it, and adds the battery voltage to the title when one is set.
 */
namespace BeldaRen.View.BatteryAnalyser {
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class VehicleHealthTestPage : global::Xamarin.Forms.ContentPage {
        
        BeldaRen.View.BatteryAnalyser.ViewModels.VehicleCheckUpViewModel VM = null;

        public VehicleHealthTestPage(BeldaRen.Model.ServerModels.JobCardSession jobCardSession) {
            InitializeComponent();
            VM = new BeldaRen.View.BatteryAnalyser.ViewModels.VehicleCheckUpViewModel(this, jobCardSession);
            BindingContext = VM;
            // A null or empty voltage leaves the title unchanged.
            if (!string.IsNullOrEmpty(jobCardSession.battery_voltage)) {
                Title = "Vehicle Health Test (" + jobCardSession.battery_voltage + ")";
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
        }
    }
}
