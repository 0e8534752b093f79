using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData
{
    public partial class FuelConsumptionDataTestPage : BasePage
    {
    }
}
