using BeldaRen.Events;
using BeldaRen.Helpers.ExceptionHandling;
using BeldaRen.Models;
using BeldaRen.Resx;
using BeldaRen.Singleton;
using BeldaRen.Views;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Messages;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Node
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadDataFromVehiclePage : BasePage
    {
    }
}
