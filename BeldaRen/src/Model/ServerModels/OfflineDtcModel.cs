/*
 * Pairs a session_id with the fault code list, stored under property mode.
 */
using System.Xml.Serialization;

namespace BeldaRen.Model.ServerModels
{
    public class OfflineDtcModel
    {
        public string session_id { get; set; }
        public DtcModel mode { get; set; }
    }

    
}
