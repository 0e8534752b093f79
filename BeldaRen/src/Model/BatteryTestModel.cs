/*
 * Battery test plans and results. A BatteryTestStep owns an ordered list of StepPid entries, and
 * each entry points at a BAPidCode. StepPid values that change during a test raise change
 * notifications so bound views update in place. BatteryAnalyzerPostModel sends results back as
 * three lists that all use the BatteryAnalyzer row shape. BatteryManagemntModel is a SQLite-net
 * table row, and BatteryModelList pairs a name with a CCA text.
 */
using BeldaRen.ViewModels;
using System.Collections.Generic;
namespace BeldaRen.Model
{
    public class BatteryTestStep
    {
        public int id { get; set; }
        public string step_name { get; set; }
        public int step_priority { get; set; }
        public string step_type { get; set; }
        public string description { get; set; }
        public string status { get; set; }
        public List<StepPid> step_pid { get; set; }
    }

    /// <summary>
    /// Derives from BaseViewModel so the setters below can call OnPropertyChanged. The plain
    /// auto-properties above stay silent when changed.
    /// </summary>
    public class StepPid : BaseViewModel
    {
        public int id { get; set; }
        public int priority { get; set; }
        public string description { get; set; }
        public string pid_type { get; set; }
        public BAPidCode pid_code { get; set; }
        public string validation_time { get; set; }
        public int min { get; set; }
        public int max { get; set; }
        public string status { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, so a bound label shows nothing before the
        /// first reading arrives.
        /// </summary>
        private string _current_value = string.Empty;
        public string current_value
        {
            set
            {
                _current_value = value;
                // The string passed here must match the property name exactly. If the property is
                // renamed without this literal, bound views stop refreshing.
                OnPropertyChanged("current_value");
            }
            get { return _current_value; }
        }

        private string _unit;
        public string unit
        {
            set
            {
                _unit = value;
                OnPropertyChanged("unit");
            }
            get { return _unit; }
        }

        /// <summary>
        /// Every entry shows ic_false.png until something assigns a different image.
        /// </summary>
        private string _statusImage = "ic_false.png";
        public string statusImage
        {
            set
            {
                _statusImage = value;
                OnPropertyChanged("statusImage");
            }
            get { return _statusImage; }
        }
    }

    public class BAPidCode
    {
        public int id { get; set; }
        public string parameter_name { get; set; }
    }

    public class BatteryAnalyzerPostModel
    {
        public string analyzer_type { get; set; }
        public List<BatteryAnalyzer> battery_analyzer { get; set; }
        /// <summary>
        /// pid_info and precondition reuse the same status/parameter/vehicle_value row shape as
        /// battery_analyzer.
        /// </summary>
        public List<BatteryAnalyzer> pid_info { get; set; }
        public List<BatteryAnalyzer> precondition { get; set; }
    }

    public class BatteryAnalyzer
    {
        public string status { get; set; }
        public string parameter { get; set; }
        public string vehicle_value { get; set; }
    }

    public class BatteryManagemntModel
    {
        /// <summary>
        /// SQLite-net uses this as the row key, so two records with the same BatteryManagemntId
        /// collide on insert.
        /// </summary>
        [SQLite.PrimaryKey]
        public long BatteryManagemntId { get; set; }
        public string BatteryName { get; set; }
        public string VoltageTxt { get; set; }
        public string VoltageValue { get; set; }
        public string InOutSidetxt { get; set; }
        public string InOutSideValue { get; set; }
        public string TypeTxt { get; set; }
        public string TypeValue { get; set; }
        public string StandardTxt { get; set; }
        public string StandardValue { get; set; }
        public string BetweenValueInput { get; set; }
        public bool IsSelected { get; set; }
        public string Selectedimg { get; set; }
    }

    public class BatteryModelList
    {
        public string Name { get; set; }
        public string CCAamps { get; set; }
    }
}
