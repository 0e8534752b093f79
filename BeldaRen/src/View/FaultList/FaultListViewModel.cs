namespace BeldaRen.ViewModels
{
    /// <summary>
    /// The offline banner of the fault list page.
    /// </summary>
    public class FaultListViewModel : BaseViewModel
    {
        public bool InternetMode => App.IsOffline;

        public string InternetStatus => "Device is in offline mode.";

        /// <summary>
        /// Refreshes the banner each time the page appears.
        /// </summary>
        public void Init()
        {
            OnPropertyChanged(nameof(InternetMode));
            OnPropertyChanged(nameof(InternetStatus));
        }
    }
}
