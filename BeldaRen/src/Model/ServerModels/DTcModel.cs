/*
 * DtcModel starts with an empty dtc list, so it is never null unless JSON sets it so. Each
 * DtcListModel row holds a record number, value, description and status.
 */
using System.Collections.Generic;

namespace BeldaRen.Model.ServerModels
{
    public class DtcModel
    {
        public List<DtcListModel> dtc { get; set; } = new List<DtcListModel>();
    }

    public class DtcListModel
    {
        public int dtc_record { get; set; }
        public string value { get; set; }
        public string description { get; set; }
        public string status { get; set; }
    }

}
