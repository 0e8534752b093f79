using BeldaRen.ViewModels;
using Rg.Plugins.Popup.Pages;

namespace BeldaRen.View.FaultList
{
    /// <summary>
    /// Popup over the fault list. It sends "FaultObject" with the fault to be mailed and
    /// "FaultPopupCompleted" when it is done; FaultListPage subscribes to both.
    /// </summary>
    public class FaultListPopUpPage : PopupPage
    {
    }

    /// <summary>
    /// The fault a FaultListPopUpPage hands back to the fault list.
    /// </summary>
    public class FaultObject
    {
    }

    /// <summary>
    /// A fault row whose extra information can be switched on and off from its row.
    /// </summary>
    public class FaultDetail : BaseViewModel
    {
        private bool showAdditionalInfo;

        public bool ShowAdditionalInfo
        {
            get { return showAdditionalInfo; }
            set
            {
                showAdditionalInfo = value;
                OnPropertyChanged();
            }
        }
    }
}
