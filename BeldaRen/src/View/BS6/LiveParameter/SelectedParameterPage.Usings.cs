using BeldaRen.Model;
using BeldaRen.template;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class SelectedParameterPage : Views.BasePage
    {       
    }
}
