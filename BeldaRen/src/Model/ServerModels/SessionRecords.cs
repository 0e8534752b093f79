using System.Collections.Generic;

namespace BeldaRen.Model.ServerModels
{
    /// <summary>
    /// Answer to a DTC record upload (job-card-session/{id}/dtc-record/).
    /// </summary>
    public class ResDtcModel
    {
    }

    /// <summary>
    /// Answer to a PID snapshot upload (job-card-session/{id}/pid-snapshot-record/).
    /// </summary>
    public class ResPidSnapshot
    {
    }

    /// <summary>
    /// One written parameter (job-card-session/{id}/pid-write-record/).
    /// </summary>
    public class PidWriteRecord
    {
    }

    public class ResPidWriteRecord
    {
    }

    /// <summary>
    /// Answer to CloseSession (job-card-session/{id}/close-session/).
    /// </summary>
    public class ResCloseSession
    {
    }

    /// <summary>
    /// Experts of the uptime centre (user/online-expert-users/).
    /// </summary>
    public class OnlineExpertModel
    {
        public List<ExpertModel> results { get; set; }
    }

    public class ExpertModel
    {
        public int id { get; set; }
        public string first_name { get; set; }
        public string mobile { get; set; }
        public string workshop { get; set; }
        public string status { get; set; }
        public string status_color { get; set; }
    }

    /// <summary>
    /// Body of a remote session request (job-card-session/{id}/remote-session/).
    /// </summary>
    public class RemoteJobCardModel
    {
        public int expert_user { get; set; }
        public string job_card_session { get; set; }
        public string remote_session_status { get; set; }
        public string status { get; set; }
        public bool request_status { get; set; }
    }

    public class ResponseJobCardModel
    {
    }

    /// <summary>
    /// Tests of the vehicle health checkup (datasets/get-vehicle-health-test/); message is set by
    /// the app.
    /// </summary>
    public class BAPreCondModel
    {
        public List<BAPreCondResult> results { get; set; }
        public string message { get; set; }
    }

    public class BAPreCondResult
    {
        public int id { get; set; }
        public string symptom_name { get; set; }
        public string battery_voltage { get; set; }
        public string status { get; set; }
        public List<BatteryTestStep> battery_test_step { get; set; }
    }

    /// <summary>
    /// Battery-analyser results of a session (analyze/battery-analyzer-data/?session=); message is
    /// set by the app.
    /// </summary>
    public class BAHistoryModel
    {
        public List<HistoryModel> results { get; set; }
        public string message { get; set; }
    }

    public class HistoryModel
    {
        public string analyzer_type { get; set; }
        public System.DateTime created { get; set; }
        public List<HistoryDetailModel> battery_analyzer { get; set; }
        public List<HistoryDetailModel> precondition { get; set; }
        public List<HistoryDetailModel> pid_info { get; set; }
    }

    public class HistoryDetailModel
    {
        public string parameter { get; set; }
        public string vehicle_value { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// Answer to SendBatteryAnalyzerData; message is set by the app.
    /// </summary>
    public class BatteryAnalyzerRespModel
    {
        public string message { get; set; }
    }
}
