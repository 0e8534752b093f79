/*
 * Resolves a named Style from the page's own resources first and then the application's, so a page
 * entry wins; returns null if neither holds the key.
 */
using BeldaRen.Controls;
using BeldaRen.Models;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.ServiceTrip_OBDII
{
    public partial class ServiceTrip_OBDII_Page : BeldaRen.Views.BasePage
    {
        private Style FindStyle(string key)
        {
            // The cast throws if the entry under this key is not a Style.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return (Style)value;
            return null;
        }
	}
}
