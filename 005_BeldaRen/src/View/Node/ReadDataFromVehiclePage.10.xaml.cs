using Torronix.Apis.Cool2.BusinessController.Common;
using Torronix.Apis.Cool2.BusinessController.ConstantBC;
using Torronix.Apis.Cool2.BusinessController.ICB;
using Torronix.Apis.Cool2.BusinessController.SCR;
using Torronix.Apis.Cool2.BusinessController.SPEnh;
using Torronix.Apis.Cool2.Utility;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Operations;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BeldaRen.DPUtils;
using BeldaRen.Helper;
using BeldaRen.ViewHelper;
using BeldaRen.Views;

using static BeldaRen.ViewHelper.ViewHelper;

namespace BeldaRen.View.Node
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadDataFromVehiclePage : BasePage
    {

    }
}
