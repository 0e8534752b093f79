/*
 * View model of the selected-parameters page: the parameters chosen on the list page, whose values
 * the page writes as they are read, and the recording time shown while a recording runs.
 */
using System.Collections.Generic;
using BeldaRen.Models;

namespace BeldaRen.ViewModels
{
    public class SelectedParameterViewModel : BaseViewModel
    {
        private List<Code> selectedParameterList;
        private string _record_timer;

        public List<Code> SelectedParameterList
        {
            get { return selectedParameterList; }
            set { selectedParameterList = value; OnPropertyChanged(nameof(SelectedParameterList)); }
        }

        public string record_timer
        {
            get { return _record_timer; }
            set { _record_timer = value; OnPropertyChanged(nameof(record_timer)); }
        }
    }
}
