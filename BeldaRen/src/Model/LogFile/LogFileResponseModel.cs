/*
 * Holds a log file record whose date, time and active flag are all strings, so callers must parse
 * them themselves.
 */
namespace BeldaRen.Model.LogFile
{
    public class LogFileResponseModel
    {
        public string log_file_id { get; set; }
        public string user_m_id { get; set; }
        public int user_id { get; set; }
        public int workshop { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string is_active { get; set; }
        public string logfile_file { get; set; }
    }
}
