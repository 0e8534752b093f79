/*
 * Loads the list of online experts from the API service with the app's JWT token and publishes it
 * through OnlineExpertList, so bound views refresh when it arrives. The constructor starts the
 * load without awaiting it, so the list stays null until the call returns.
 */
using System.Collections.Generic;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;

namespace BeldaRen.ViewModels
{
    /// <summary>
    /// The online experts of the uptime centre (user/online-expert-users/), loaded when the page
    /// is created.
    /// </summary>
    public class RemoteDiagnosticViewModel : BaseViewModel
    {
        private List<ExpertModel> onlineExpertList;

        public List<ExpertModel> OnlineExpertList
        {
            get { return onlineExpertList; }
            set
            {
                onlineExpertList = value;
                OnPropertyChanged();
            }
        }

        public RemoteDiagnosticViewModel()
        {
            LoadOnlineExperts();
        }

        private async void LoadOnlineExperts()
        {
            var onlineExpertModel = await new ApiServices().GetOnlineExpert(App.JwtToken);
            // A null response sets the list to null rather than keeping any earlier value.
            OnlineExpertList = onlineExpertModel?.results;
        }
    }
}
