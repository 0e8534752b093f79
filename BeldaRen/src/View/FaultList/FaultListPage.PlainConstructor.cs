/*
 * Gives FaultListPage, a partial page compiled from its XAML at build time, a parameterless
 * constructor that loads that markup.
 */
using BeldaRen.DiagApplication.Class;
using BeldaRen.Helper;
using BeldaRen.Model;
using BeldaRen.View.RoutineList;
using BeldaRen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Torronix.Apis.DataLayout.Resource;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.FaultList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultListPage : BasePage
    {
        public FaultListPage()
        {
            // Builds the elements declared in the page's XAML, so any code that uses named
            // elements must run after this call or those fields are still null.
            InitializeComponent();
        }
    }
}
