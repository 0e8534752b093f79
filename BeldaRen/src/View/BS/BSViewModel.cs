namespace BeldaRen.ViewModels
{
    /// <summary>
    /// The offline banner of the diagnostics pages (BsPage, BS6Page).
    /// </summary>
    public class BSViewModel : BaseViewModel
    {
        public bool InternetMode => App.IsOffline;

        public string InternetStatus => "Device is in offline mode.";
    }
}
