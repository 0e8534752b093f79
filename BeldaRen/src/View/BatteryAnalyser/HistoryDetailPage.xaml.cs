/*
 * Builds a Xamarin.Forms page and binds it to a view model created from the given job card session
 * and history entry.
 */
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryDetailPage : ContentPage
    {
        HistoryDetailViewModel viewModel;
        public HistoryDetailPage(JobCardSession jobcard, HistoryModel SelectedHistory)
        {
            InitializeComponent();
            // The view model also receives the page itself.
            BindingContext = viewModel = new HistoryDetailViewModel(this, jobcard, SelectedHistory);
        }
    }
}
