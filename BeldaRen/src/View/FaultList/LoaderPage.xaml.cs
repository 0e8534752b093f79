using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.FaultList
{
    /// <summary>
    /// Busy popup. The caller sets the static values before pushing a new instance, which shows
    /// LoaderMessage and ProgressValue.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoaderPage : PopupPage
    {
        public static bool IsEnableRelativeLayout;
        public static bool IsEnableBluetooth;
        public static object AdapterState;
        public static string LoginBody;
        public static string SelectProtocolTxId;
        public static object SelectedCsfm;
        public static object SelectedProgram;
        public static double ProgressValue;
        public static bool IsCanelSupported;
        public static string LoaderMessage;

        public LoaderPage()
        {
            InitializeComponent();
            txtLoaderMessage.Text = LoaderMessage;
            pbLoader.Progress = ProgressValue;
        }
    }
}
