using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelConsumptionDataTestPage : BasePage
    {
    }
}
