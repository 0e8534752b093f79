using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BeldaRen.Views;


namespace BeldaRen.View.Node
{
    public partial class ReadDataFromVehiclePage : BasePage
    {

    }
}
