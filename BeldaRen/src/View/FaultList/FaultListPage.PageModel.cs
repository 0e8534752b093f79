namespace BeldaRen.View.FaultList
{
    using BeldaRen.Model;
    using BeldaRen.ViewModels;
    using BeldaRen.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    ///     Class that represents the fault list page.
    /// </summary>
    /// <seealso cref="BeldaRen.Views.BasePage" />
    public partial class FaultListPage : BasePage
    {
        /// <summary>
        ///     The page model object is of type FaultListViewModel.
        /// </summary>
        private FaultListViewModel pageModel;
    }
}
