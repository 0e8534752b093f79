/*
 * Bindable holders for battery and alternator test results, paged vehicle parameter responses, and
 * a support request carrying fault codes. BatteryTest, AlternatorTest and VehicleParaModel store
 * each value and then raise OnPropertyChanged with the matching name. This lets views bound to one
 * instance update as readings are assigned. All measured values are strings, so callers format and
 * parse them. NeedHelpPostModel nests Data, which holds a list of DTC entries.
 */
using BeldaRen.ViewModels;
using System;
using System.Collections.Generic;

namespace BeldaRen.Model
{
    /// <summary>
    /// SOH, SOC, InrRes, CCA and Voltage start at "0", so bound displays show 0 before a test fills
    /// them. Every other text starts as null.
    /// </summary>
    public class BatteryTest : BaseViewModel
    {
        /// <summary>
        /// Plain auto-property with no notification, so assigning it after binding does not update
        /// a bound view.
        /// </summary>
        public string message { get; set; }

        private string _Hint;
        public string Hint { get => _Hint; set { _Hint = value; OnPropertyChanged("Hint"); } }

        private string _BTR;
        public string BTR { get => _BTR; set { _BTR = value; OnPropertyChanged("BTR"); } }

        private string _SOH = "0";
        public string SOH { get => _SOH; set { _SOH = value; OnPropertyChanged("SOH"); } }

        private string _SOC = "0";
        public string SOC { get => _SOC; set { _SOC = value; OnPropertyChanged("SOC"); } }

        private string _InrRes = "0";
        public string InrRes { get => _InrRes; set { _InrRes = value; OnPropertyChanged("InrRes"); } }

        private string _CCA = "0";
        public string CCA { get => _CCA; set { _CCA = value; OnPropertyChanged("CCA"); } }

        private string _Voltage = "0";
        public string Voltage { get => _Voltage; set { _Voltage = value; OnPropertyChanged("Voltage"); } }

        private string _BattryStatusTxt;
        public string BattryStatusTxt { get => _BattryStatusTxt; set { _BattryStatusTxt = value; OnPropertyChanged("BattryStatusTxt"); } }

        private string _BattryStatusTxtColor;
        public string BattryStatusTxtColor { get => _BattryStatusTxtColor; set { _BattryStatusTxtColor = value; OnPropertyChanged("BattryStatusTxtColor"); } }

        private string _BattryStatusImg;
        public string BattryStatusImg { get => _BattryStatusImg; set { _BattryStatusImg = value; OnPropertyChanged("BattryStatusImg"); } }

        private string _StartVoltNumber;
        public string StartVoltNumber { get => _StartVoltNumber; set { _StartVoltNumber = value; OnPropertyChanged("StartVoltNumber"); } }

        private string _VoltSampalInterval;
        public string VoltSampalInterval { get => _VoltSampalInterval; set { _VoltSampalInterval = value; OnPropertyChanged("VoltSampalInterval"); } }

        private string _IsNotmalOrIsLow;
        public string IsNotmalOrIsLow { get => _IsNotmalOrIsLow; set { _IsNotmalOrIsLow = value; OnPropertyChanged("IsNotmalOrIsLow"); } }

        private string _StartTime;
        public string StartTime { get => _StartTime; set { _StartTime = value; OnPropertyChanged("StartTime"); } }

        private string _MinVolt;
        public string MinVolt { get => _MinVolt; set { _MinVolt = value; OnPropertyChanged("MinVolt"); } }

        private string _MaxVolt;
        public string MaxVolt { get => _MaxVolt; set { _MaxVolt = value; OnPropertyChanged("MaxVolt"); } }

        private string _PositiveOrNigetive;
        public string PositiveOrNigetive { get => _PositiveOrNigetive; set { _PositiveOrNigetive = value; OnPropertyChanged("PositiveOrNigetive"); } }

        private string _MinVoltage;
        public string MinVoltage { get => _MinVoltage; set { _MinVoltage = value; OnPropertyChanged("MinVoltage"); } }

        private string _MaxVoltage;
        public string MaxVoltage { get => _MaxVoltage; set { _MaxVoltage = value; OnPropertyChanged("MaxVoltage"); } }

    }

    public class AlternatorTest : BaseViewModel
    {
        /// <summary>
        /// Like BatteryTest.message, this carries no change notification.
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// These status fields start null, so bound status text, colour and image stay empty until
        /// a result is assigned.
        /// </summary>
        private string _AlternatorStatusTxt;
        public string AlternatorStatusTxt { get => _AlternatorStatusTxt; set { _AlternatorStatusTxt = value; OnPropertyChanged("AlternatorStatusTxt"); } }

        private string _AlternatorStatusColor;
        public string AlternatorStatusColor { get => _AlternatorStatusColor; set { _AlternatorStatusColor = value; OnPropertyChanged("AlternatorStatusColor"); } }

        private string _AlternatorStatusImg;
        public string AlternatorStatusImg { get => _AlternatorStatusImg; set { _AlternatorStatusImg = value; OnPropertyChanged("AlternatorStatusImg"); } }

        private string _VoltageType;
        public string VoltageType { get => _VoltageType; set { _VoltageType = value; OnPropertyChanged("VoltageType"); } }

        private string _UnLoadedVoltage;
        public string UnLoadedVoltage { get => _UnLoadedVoltage; set { _UnLoadedVoltage = value; OnPropertyChanged("UnLoadedVoltage"); } }

        private string _LoadedVoltage;
        public string LoadedVoltage { get => _LoadedVoltage; set { _LoadedVoltage = value; OnPropertyChanged("LoadedVoltage"); } }

        private string _RippelVoltage;
        public string RippelVoltage { get => _RippelVoltage; set { _RippelVoltage = value; OnPropertyChanged("RippelVoltage"); } }

        private string _PosOrNig;
        public string PosOrNig { get => _PosOrNig; set { _PosOrNig = value; OnPropertyChanged("PosOrNig"); } }

    }

    /// <summary>
    /// A paged response: count, a results page and links to neighbouring pages. next and previous
    /// are typed object, so a JSON null or a string both deserialize without a fixed type.
    /// </summary>
    public class VehicleParaRootModel
    {
        public int count { get; set; }
        public object next { get; set; }
        public object previous { get; set; }
        public List<VehicleParaModel> results { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// id and parameter_name are fixed per row. current_value and unit notify because they change
    /// while readings stream in.
    /// </summary>
    public class VehicleParaModel : BaseViewModel
    {
        public int id { get; set; }
        public string parameter_name { get; set; }

        private string _current_value;
        public string current_value
        {
            set
            {
                _current_value = value;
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
        /// Selected notifies so a bound check mark follows changes made from code as well as from
        /// the view.
        /// </summary>
        private bool mSelected;
        public bool Selected
        {
            get { return mSelected; }
            set
            {
                mSelected = value;
                OnPropertyChanged("Selected");
            }
        }
    }

    public class DTC
    {
        public string DTCcode { get; set; }
        public string DTCstatus { get; set; }
        public string DTCDescription { get; set; }
        public string DTCRemarks { get; set; }
        public string DTCEUC { get; set; }
        /// <summary>
        /// Nullable, so an entry with no recorded time keeps null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? DTCRecordedTime { get; set; }
    }

    public class Data
    {
        public List<DTC> DTC_details { get; set; }

    }

    /// <summary>
    /// The support request body. The contact fields and Remarks go alongside the job card number,
    /// and data carries the fault codes in its DTC_details list.
    /// </summary>
    public class NeedHelpPostModel
    {
        public string password { get; set; }
        public string jcno { get; set; }
        public string ContactPerson { get; set; }
        public string ContactNo { get; set; }
        public string Remarks { get; set; }
        public Data data { get; set; }
    }

}
