/*
 * A parameterless constructor that only builds the page's controls; the activity scheduler field
 * stays unset.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Views;
using Acr.UserDialogs;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData
{
    public partial class FuelConsumptionDataTestPage : BasePage
    {
        public FuelConsumptionDataTestPage()
        {
            InitializeComponent();
        }
    }
}
