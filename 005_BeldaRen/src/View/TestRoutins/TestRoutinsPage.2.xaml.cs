using BeldaRen.Resx;
using BeldaRen.TestManager;
using BeldaRen.Views;
using BeldaRen.Views.PopUps;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestRoutinsPage : BasePage
    {
    }
}
