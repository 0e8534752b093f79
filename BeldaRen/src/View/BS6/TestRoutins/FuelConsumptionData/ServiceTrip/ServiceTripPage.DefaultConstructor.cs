/*
 * Builds the page from its XAML and resolves styles by key, checking the page's own resources
 * before the application-wide dictionary.
 */
using System.ComponentModel;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.ServiceTrip
{
    public partial class ServiceTripPage : BasePage
    {
        public ServiceTripPage()
        {
            InitializeComponent();
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Style)value;
            }
            // A key missing here makes the dictionary indexer throw instead of returning null.
            return (Style)Application.Current.Resources[key];
        }
    }
}
