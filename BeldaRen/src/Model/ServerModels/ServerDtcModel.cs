/*
 * Dtc matches DtcListModel plus a server id. ClearDtc pairs a session with a status text.
 */
namespace BeldaRen.Model.ServerModels
{
    public class Dtc
    {
        public int id { get; set; }
        public int dtc_record { get; set; }
        public string description { get; set; }
        public string value { get; set; }
        public string status { get; set; }
    }

    public class ClearDtc
    {
        public string session { get; set; }
        public string status { get; set; }
    }

}
