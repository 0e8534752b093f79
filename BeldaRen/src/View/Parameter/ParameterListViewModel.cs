using System.Collections.ObjectModel;
using BeldaRen.ViewModels;

namespace BeldaRen.View.Parameter
{
    /// <summary>
    /// View model of the write-parameter list: its warning popup and the parameters selected to write.
    /// </summary>
    public class ParameterListViewModel : BaseViewModel
    {
        private bool isWarningPopupVisible;

        public bool IsWarningPopupVisible
        {
            get => isWarningPopupVisible;
            set
            {
                isWarningPopupVisible = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ParameterItem> SelectedParameters { get; } = new ObservableCollection<ParameterItem>();

        public void CloseWarningPopup()
        {
            IsWarningPopupVisible = false;
        }

        public void ClearParameterSelections()
        {
            SelectedParameters.Clear();
        }
    }
}
