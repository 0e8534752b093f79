/*
 * Server reply shapes: error lists keyed by remote session id, a combined reply holding an error
 * body or a new job card plus a status, and a user profile with token and expiry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BeldaRen.Model.ServerModels
{
    public class NonFieldError
    {
        public string remote_session_id { get; set; }
        public string error { get; set; }
    }


    public class BadRequestResponseModel
    {
        public List<NonFieldError> non_field_errors { get; set; }
    }

    public class MainResponseModel
    {
        public BadRequestResponseModel badRequestResponseModel { get; set; }
        public ResponseJobCardModel NewRequestResponseModel { get; set; }
        public string status { get; set; }

    }


    public class ServerVehicleModel
    {

    }
    public class TorronixUserModel
    {
        public string torronix_id { get; set; }
    }

    public class UserResModel
    {
        public int id { get; set; }
        public Licences licences { get; set; }
        public string last_name { get; set; }
        public string role { get; set; }
        public int workshop_id { get; set; }
        /// <summary>
        /// Newtonsoft.Json reads a date string into this DateTime; a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        public DateTime expires { get; set; }
        public string token { get; set; }
        /// <summary>
        /// Items are typed object, so Newtonsoft.Json fills them with JSON token objects rather
        /// than typed models.
        /// </summary>
        public List<object> vehicle_models { get; set; }
        public string user { get; set; }
        public string first_name { get; set; }
        public string mobile { get; set; }
        public string user_m_id { get; set; }
    }

    public class ErrorClass
    {
        public string error{ get; set; }
    }
}
