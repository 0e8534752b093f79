using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Parameter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterListPage : BasePage
    {
        public ParameterListPage()
        {
            InitializeComponent();
        }
    }
}
