using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BeldaRen.Models
{
    /// <summary>
    /// One row of a selection list: the item, whether its switch is on, and the short name shown
    /// for it. Selected raises PropertyChanged, so clearing it in code turns the bound switch off.
    /// </summary>
    public class SelectableData<T> : INotifyPropertyChanged
    {
        private bool selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Data { get; set; }

        public string NodeRepresentName { get; set; }

        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
