/*
 * Shows a vehicle parameter list that a search box filters, with state held in a view model built
 * from the job card session. Each text change rebuilds the shown list from the unfiltered one.
 */
using System;
using System.Linq;
using BeldaRen.Controls;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using PCLStorage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleParameterPage : ContentPage
    {
        private VehicleParaViewModel viewModel;
        public VehicleParameterPage(Model.ServerModels.JobCardSession jobCardSession)
        {
            InitializeComponent();
            // The view model is kept in a field so the search handler can read its search key and
            // both lists.
            BindingContext = viewModel = new VehicleParaViewModel(jobCardSession, this);
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // If the unfiltered list is null or empty, the shown list is left unchanged.
                if (viewModel.StaticParameterList != null && viewModel.StaticParameterList.Any())
                {
                    if (!string.IsNullOrEmpty(viewModel.search_key))
                    {
                        // Both sides are lowercased, so the key "volt" matches "Battery Voltage".
                        // The result replaces the collection rather than editing it.
                        viewModel.ParameterList = new System.Collections.ObjectModel.ObservableCollection<Model.VehicleParaModel>(viewModel.StaticParameterList.Where(x => x.parameter_name.ToLower().Contains(viewModel.search_key.ToLower())).ToList());
                    }
                    else
                    {
                        // An empty key restores a full copy of the unfiltered list.
                        viewModel.ParameterList = new System.Collections.ObjectModel.ObservableCollection<Model.VehicleParaModel>(viewModel.StaticParameterList.ToList());
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
