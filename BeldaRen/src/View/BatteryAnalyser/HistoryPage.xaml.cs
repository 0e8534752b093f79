/*
 * Shows a compiled XAML page bound to a history view model built for one job card session.
 */
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : ContentPage
    {

        HistoryViewModel viewModel;

        public HistoryPage(JobCardSession jobcard)
        {
            InitializeComponent();
            // The same view model is kept in a field and handed this page.
            BindingContext = viewModel = new HistoryViewModel(this,jobcard);
            
        }

    }
}
