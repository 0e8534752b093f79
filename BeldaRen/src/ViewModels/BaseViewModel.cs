using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace BeldaRen.ViewModels
{
    /// <summary>
    /// Change notification for bound models, and the page a view model navigates from.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        protected Page page;

        public BaseViewModel()
        {
        }

        public BaseViewModel(Page page)
        {
            this.page = page;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
