/*
 * Data holders for fault-code results: lists of codes per ECU name and per frame, a pair of result
 * lists, a bindable ECU entry whose opacity raises change notification, and a read response with a
 * two-dimensional code array and a count.
 */
using System.Collections.Generic;
using BeldaRen.Model.ServerModels;

namespace BeldaRen.Models
{
    public class DtcModel
    {
        public string ecu_name { get; set; }
        public List<DtcListModel> dtc_list { get; set; }
    }

    public class IVN_DtcModel
    {
        public string frame_name { get; set; }
        public string frame_id { get; set; }
        public List<FrameId> dtc_list { get; set; }
    }

    public class IVNdtc_AND_dtc
    {
        /// <summary>
        /// Both lists start empty, so callers can Add to them without a null check unless a setter
        /// replaces them.
        /// </summary>
        public List<IVN_Result> IDCT_R { get; set; } = new List<IVN_Result>();

        public List<DtcResults> DTC_R { get; set; } = new List<DtcResults>();
    }
    public class DtcEcusModel : ViewModels.BaseViewModel
    {
        private double _opacity;
        public string ecu_name { get; set; }

        public double opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                _opacity = value;
                // The name passed matches the property name, so bindings to opacity update when it
                // changes.
                OnPropertyChanged("opacity");
            }
        }

        public List<DtcCode> dtc_list { get; set; }
    }

    public class ReadDtcResponseModel
    {
        public string status { get; set; }
        public string[,] dtcs { get; set; }

        public ushort noofdtc { get; set; }
    }
}
