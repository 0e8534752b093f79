/*
 * Shapes of the job-card JSON the app sends and receives: bodies for new job cards and sessions,
 * and the job cards, sessions and look-ups that come back. Most property names are lowercase with
 * underscores and spelled as they stand (chasis_id), so renaming one changes the JSON key a
 * default serializer writes or reads for it. Several fields that read as numbers or flags are
 * strings in the request bodies.
 */
using System;
using System.Collections.Generic;

namespace BeldaRen.Model.ServerModels
{
    /// <summary>
    /// Body of a new job card (analyze/job-card/).
    /// </summary>
    public class SendJobcardData
    {
        /// <summary>
        /// Spelled chasis_id here and on the answer types, so request and answer keys stay the
        /// same.
        /// </summary>
        public string chasis_id { get; set; }
        public string complaints { get; set; }
        public string date { get; set; }
        public string engine_no { get; set; }
        /// <summary>
        /// A string in this body, while JobcardModel and ExistJobCardResult read km_covered as an
        /// int.
        /// </summary>
        public string km_covered { get; set; }
        public string vehicle_model_id { get; set; }
        public string model { get; set; }
        /// <summary>
        /// Mixed case, unlike its neighbours; the key is sent as written.
        /// </summary>
        public string VehModDes { get; set; }
        public string status { get; set; }
        public string job_card_name { get; set; }
        public string submodel { get; set; }
        public string vehicle_segment { get; set; }
        public string job_card_status { get; set; }
        public string device_mac_id { get; set; }
        public string fert_code { get; set; }
        public string registration_no { get; set; }
        public string session_type { get; set; }
        public string source { get; set; }
        public string battery_name { get; set; }
        public string battery_position { get; set; }
        public string battery_standard { get; set; }
        public string battery_type { get; set; }
        public string battery_voltage { get; set; }
        public string rated_value { get; set; }
        /// <summary>
        /// A string, not a bool; JobCardSession documents "ACTIVE" or "INACTIVE" for the same key.
        /// </summary>
        public string is_battery_analyzer { get; set; }
    }

    /// <summary>
    /// Answer to SendJobCard: the created job card, or the job card of the same name that already
    /// exists (the server's 400 answer).
    /// </summary>
    public class MainResultClass
    {
        /// <summary>
        /// Both are reference types with no initial value, so each stays null until set.
        /// </summary>
        public SameJobcard SameJobcard { get; set; }
        public JobcardModel CreateJobcard { get; set; }
    }

    public class SameJobcard
    {
        public List<string> job_card_name { get; set; }
    }

    public class JobcardModel
    {
        public string id { get; set; }
        public string status { get; set; }
        public string chasis_id { get; set; }
        public string complaints { get; set; }
        /// <summary>
        /// Not nullable: if the key is absent the property keeps default(DateTime), and a JSON null
        /// cannot be read into it.
        /// </summary>
        public DateTime created { get; set; }
        public int km_covered { get; set; }
        public string registration_no { get; set; }
        /// <summary>
        /// Uses the shared JobCardSession type that the session list also uses.
        /// </summary>
        public List<JobCardSession> job_card_session { get; set; }
    }

    /// <summary>
    /// Job cards of a given name (analyze/job-card/?job_card_name=).
    /// </summary>
    public class ExistJobCard
    {
        /// <summary>
        /// Stays null, not empty, when no results value is assigned.
        /// </summary>
        public List<ExistJobCardResult> results { get; set; }
    }

    public class ExistJobCardResult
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
        /// <summary>
        /// Typed object, so any JSON shape, including null, is accepted.
        /// </summary>
        public object created_by { get; set; }
        public DateTime created { get; set; }
        public DateTime modified { get; set; }
    }

    /// <summary>
    /// Body of a new session on an existing job card (analyze/job-card/{id}/job-card-session/).
    /// </summary>
    public class PostJobCardSession
    {
        public string device_mac_id { get; set; }
        /// <summary>
        /// The id of the job card the session belongs to, as text.
        /// </summary>
        public string job_card { get; set; }
        public string job_card_name { get; set; }
        public string session_type { get; set; }
        public string source { get; set; }
        public string status { get; set; }
        public string vehicle_model_id { get; set; }
        public string battery_name { get; set; }
        public string battery_position { get; set; }
        public string battery_standard { get; set; }
        public string battery_type { get; set; }
        public string battery_voltage { get; set; }
        public string rated_value { get; set; }
        public string is_battery_analyzer { get; set; }
    }

    /// <summary>
    /// The session created by PostJobCardSession.
    /// </summary>
    public class Result
    {
        public string id { get; set; }
        public string session_id { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Nullable, unlike created on the job card types, so a JSON null is accepted here.
        /// </summary>
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public string source { get; set; }
        public string session_type { get; set; }
        /// <summary>
        /// These five are typed object, so their JSON shape is not fixed here.
        /// </summary>
        public object user { get; set; }
        public object device { get; set; }
        public object device_dongle { get; set; }
        public object automated_session { get; set; }
        public object job_card_remote_session { get; set; }
        public VehicleModel vehicle_model { get; set; }
        public string battery_name { get; set; }
        public string battery_voltage { get; set; }
        public string battery_position { get; set; }
        public string battery_type { get; set; }
        public string battery_standard { get; set; }
        public string rated_value { get; set; }
        public string is_battery_analyzer { get; set; }
    }

    /// <summary>
    /// Sessions of a job card (GET analyze/job-card/{id}/job-card-session/).
    /// </summary>
    public class ResCreateSessionModel
    {
    }

    /// <summary>
    /// A job card looked up at the job-card approval service (its "d" record).
    /// </summary>
    public class D
    {
        /// <summary>
        /// Capitalised names kept as written; KmsCover is a string, while JobcardModelSecond reads
        /// KmCovered as an int.
        /// </summary>
        public string RegNo { get; set; }
        public string Vhvin { get; set; }
        public string EngNo { get; set; }
        public string VehMod { get; set; }
        public string KmsCover { get; set; }
    }

    /// <summary>
    /// A job card looked up at the ticket service.
    /// </summary>
    public class JobcardModelSecond
    {
        public string VehicleRegisterNumber { get; set; }
        public string ChassisNo { get; set; }
        public string ModelNumber { get; set; }
        public int KmCovered { get; set; }
    }
}
