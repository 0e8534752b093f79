/*
 * Shapes a live parameter chart: each PidLive carries shared x-axis labels plus one named value
 * series per parameter, and OfflinePidRecord tags that same list with a session id.
 */
using System.Collections.Generic;

namespace BeldaRen.Model.ServerModels
{
    public class PIDLiveRecord
    {
        public List<PidLive> pid_live { get; set; }
    }

    public class YAxisPointName
    {
        public string pid_name { get; set; }
        public List<string> value { get; set; }
    }

    public class PidLive
    {
        public List<string> x_axis_point { get; set; }
        public List<YAxisPointName> y_axis_point_name { get; set; }
    }

    //OffLine

    public class OfflinePidRecord
    {
        public string session_id { get; set; }
        public List<PidLive> list { get; set; }
    }
}
