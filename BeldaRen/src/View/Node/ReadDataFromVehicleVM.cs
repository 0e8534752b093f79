/*
 * Holds a list of Module items and two height values for a view to bind to; each setter stores the
 * value and then raises OnPropertyChanged with the property's name.
 */
using BeldaRen.Model.NodeModel;
using BeldaRen.ViewModels;
using System.Collections.ObjectModel;
using Module = BeldaRen.Model.NodeModel.Module;


namespace BeldaRen.View.Node
{
    public class ReadDataFromVehicleVM : BaseViewModel
    {
        public ObservableCollection<Module> _moduleList;
        /// <summary>
        /// Only replacing the whole collection passes through here; item adds and removes are
        /// reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Module> ModuleList
        {
            get
            {
                return _moduleList;
            }
            set
            {
                _moduleList = value;
                OnPropertyChanged("ModuleList");
            }
        }

        public double _height;
        public double height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                // Raised on every assignment, even for an unchanged value.
                OnPropertyChanged("height");
            }
        }

        public double _list_height;
        public double list_height
        {
            get
            {
                return _list_height;
            }
            set
            {
                _list_height = value;
                OnPropertyChanged("list_height");
            }
        }

        public ReadDataFromVehicleVM()
        {
            // Going through the setter leaves the list empty rather than null and sends its first
            // notification.
            ModuleList = new ObservableCollection<Module>();
        }

    }
}
