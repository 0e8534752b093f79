using System;

namespace BeldaRen.Model.ServerModels
{
    /// <summary>
    /// One session on a job card, as the backend lists it (analyze/new/my-job-card/) and as the app
    /// hands it from page to page.
    /// </summary>
    public class JobCardSession
    {
        public string id { get; set; }
        public string session_id { get; set; }
        public string status { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public string source { get; set; }
        public string session_type { get; set; }
        public object user { get; set; }
        public object device { get; set; }
        public object device_dongle { get; set; }
        public object automated_session { get; set; }
        public object job_card_remote_session { get; set; }
        public JobCard job_card { get; set; }
        public VehicleModel vehicle_model { get; set; }
        public string battery_name { get; set; }
        public string battery_voltage { get; set; }
        public string battery_position { get; set; }
        public string battery_type { get; set; }
        public string battery_standard { get; set; }
        public string rated_value { get; set; }
        /// <summary>
        /// "ACTIVE" for a battery-analyser (vehicle health) session, "INACTIVE" otherwise.
        /// </summary>
        public string is_battery_analyzer { get; set; }

        /// <summary>
        /// Start date as the job card list shows it.
        /// </summary>
        public string show_start_date => start_date?.ToString("dd/MM/yyyy hh:mm tt");
    }

    public class JobCard
    {
        public string id { get; set; }
        public string job_card_name { get; set; }
        public string status { get; set; }
        public string fert_code { get; set; }
        public string vehicle_segment { get; set; }
        public string vehicle_model { get; set; }
        public string vehicle_model_id { get; set; }
        public string chasis_id { get; set; }
        public string registration_no { get; set; }
        public int km_covered { get; set; }
        public string complaints { get; set; }
        public object created_by { get; set; }
        public DateTime created { get; set; }
        public DateTime modified { get; set; }
    }

    public class VehicleModel
    {
        public string name { get; set; }
        public string model_year { get; set; }
        public object sub_models { get; set; }
        public Parent parent { get; set; }
    }

    public class Parent
    {
        public string name { get; set; }
        public string model_year { get; set; }
        public string parent { get; set; }
    }

    /// <summary>
    /// Licences of the signed-in user, as the login answer reports them.
    /// </summary>
    public class Licences
    {
        public bool dms_job_card { get; set; }
    }
}
