namespace BeldaRen.View.FaultList
{
    using BeldaRen.Model;
    using BeldaRen.ViewModel;
    using BeldaRen.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    ///     Class that represents the fault list page.
    /// </summary>
    /// <seealso cref="BeldaRen.Views.BasePage" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultListPage : BasePage
    {
        /// <summary>
        ///     The page model object is of type FaultListPageModel.
        /// </summary>
        private FaultListPageModel pageModel;
    }
}
