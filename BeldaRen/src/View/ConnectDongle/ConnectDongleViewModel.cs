using System.Collections.ObjectModel;
using BeldaRen.View.ConnectDongle;

namespace BeldaRen.ViewModels
{
    /// <summary>
    /// The dongles found by discovery, shown in the page's dongle list.
    /// </summary>
    public class ConnectDongleViewModel : BaseViewModel
    {
        private ObservableCollection<DisDongleModel> discoveredDogleLst = new ObservableCollection<DisDongleModel>();

        public ObservableCollection<DisDongleModel> DiscoveredDogleLst
        {
            get { return discoveredDogleLst; }
            set
            {
                discoveredDogleLst = value;
                OnPropertyChanged();
            }
        }
    }
}
