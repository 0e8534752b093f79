using BeldaRen.Models;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Node
{
    public partial class ReadDataFromVehiclePage : BasePage
    {
    }
}
