/*
 * Builds the page from XAML, shows the EMS view, hides the IECU view, and subscribes to binding
 * context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Models;
using BeldaRen.Views;


namespace BeldaRen.View.Parameter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterListPage : BasePage
	{
		public ParameterListPage ()
		{
			// Runs first so the named views exist before their visibility is set.
			InitializeComponent();
            IecuView.IsVisible = false;
			EmsView.IsVisible = true;

            this.BindingContextChanged += ParameterListPage_BindingContextChanged;
        }		
	}
}
