/*
 * The P1UFO fault-code table of a live parameter: the rows the selected-parameters page builds from
 * each monitoring answer and shows under the parameter.
 */
using System.Collections.ObjectModel;
using BeldaRen.View.BS6.LiveParameter;

namespace BeldaRen.Models
{
    public partial class Code
    {
        private ObservableCollection<SubListModel> _sublist;

        public ObservableCollection<SubListModel> Sublist
        {
            get { return _sublist; }
            set { _sublist = value; OnPropertyChanged("Sublist"); }
        }
    }
}
