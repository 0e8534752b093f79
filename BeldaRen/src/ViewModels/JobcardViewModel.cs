using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;

namespace BeldaRen.ViewModels
{
    /// <summary>
    /// The job card sessions of the signed-in user. MinJobCardList holds every session; JobCardList
    /// is the part the page shows.
    /// </summary>
    public class JobcardViewModel : BaseViewModel
    {
        private ObservableCollection<JobCardSession> jobCardList;
        private bool working;

        public List<JobCardSession> MinJobCardList { get; private set; } = new List<JobCardSession>();

        public ObservableCollection<JobCardSession> JobCardList
        {
            get { return jobCardList; }
            set
            {
                jobCardList = value;
                OnPropertyChanged();
            }
        }

        public bool Working
        {
            get { return working; }
            set
            {
                working = value;
                OnPropertyChanged();
            }
        }

        public bool InternetMode => App.IsOffline;

        public string InternetStatus => "Device is in offline mode.";

        /// <summary>
        /// Loads the sessions from the server (the last stored list when it cannot be reached) and
        /// shows the regular job cards.
        /// </summary>
        public async Task GetJobCardList()
        {
            MinJobCardList = await new ApiServices().GetJobCard(App.JwtToken) ?? new List<JobCardSession>();
            JobCardList = new ObservableCollection<JobCardSession>(MinJobCardList.Where(x => x.is_battery_analyzer == "INACTIVE"));
            OnPropertyChanged(nameof(InternetMode));
        }
    }
}
