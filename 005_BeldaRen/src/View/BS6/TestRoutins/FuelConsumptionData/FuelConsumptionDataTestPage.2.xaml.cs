using BeldaRen.CommonClasses.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Views;
using Acr.UserDialogs;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelConsumptionDataTestPage : BasePage
    {
        public FuelConsumptionDataTestPage()
        {
            InitializeComponent();
        }
    }
}
