/*
 * Code-behind for a page whose compiled XAML lists bound job cards.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.VehicleModel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModelPage : ContentPage
    {
        public ModelPage()
        {
            // Builds the XAML tree, including the list named list, before other use.
            InitializeComponent();
        }
    }
}
