/*
 * Loads the page's XAML, then makes a new IndividualProgrammingListViewModel, built from the
 * page's ServiceFactory, the binding context.
 */
using Acr.UserDialogs;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class IndividualProgrammingListPage : BasePage
    {        
        #region Constructors

        public IndividualProgrammingListPage()
        {
            this.InitializeComponent();
            this.BindingContext=new IndividualProgrammingListViewModel(this.ServiceFactory);
        }
        #endregion
    }
}
