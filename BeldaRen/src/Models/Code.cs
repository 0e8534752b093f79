using System.Collections.Generic;

namespace BeldaRen.Models
{
    /// <summary>
    /// A live parameter of the PID data set: its code, names, unit and how it is read from the
    /// ECU's answer, plus what the live-parameter screens keep for it (its ECU, whether it is
    /// selected, and the value last read, which bound views show as it changes).
    /// </summary>
    public partial class Code : ViewModels.BaseViewModel
    {
        private string _unit;
        private string _values;
        private bool _isSelected;

        public string id { get; set; }
        public string code { get; set; }
        public string short_name { get; set; }
        public string long_name { get; set; }
        public string ECUType { get; set; }
        public string KeyName { get; set; }
        public string ModelType { get; set; }
        public string NodeType { get; set; }
        public bool IsOBD { get; set; }
        public double min { get; set; }
        public double max { get; set; }
        public double resolution { get; set; }
        public double offset { get; set; }
        public int length { get; set; }
        public int total_len { get; set; }
        public int byte_position { get; set; }
        public int start_bit_position { get; set; }
        public int end_bit_position { get; set; }
        public bool bitcoded { get; set; }
        public string message_type { get; set; }
        public List<string> messages { get; set; }
        public bool read { get; set; }
        public bool write { get; set; }
        public bool reset { get; set; }
        public string reset_value { get; set; }
        public string write_pid { get; set; }

        public string unit
        {
            get { return _unit; }
            set { _unit = value; OnPropertyChanged("unit"); }
        }

        public string Values
        {
            get { return _values; }
            set { _values = value; OnPropertyChanged("Values"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }
    }
}
