using BeldaRen.Constants;
using BeldaRen.Model;
using BeldaRen.Utils;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Node
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadDataFromVehiclePage : BasePage
    {
    }
}
