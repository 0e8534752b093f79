/*
 * Wraps lists of parameter snapshot readings as code and value strings, with PIDSnapshotModel
 * adding a description, either bare or tagged with a session id.
 */
using System.Collections.Generic;

namespace BeldaRen.Model.ServerModels
{
    public class pid_snapshot_record
    {
        public List<snapshot_record> pid_snapshot { get; set; }
    }

    public class snapshot_record
    {
        public string code { get; set; }
        public string value { get; set; }
    }

    public class PIDSnapshotModel
    {
        public string code { get; set; }
        public string value { get; set; }
        public string description { get; set; }
    }

    public class PIDMainRoot
    {
        public List<PIDSnapshotModel> pid_snapshot { get; set; }
    }

    public class OffinePidSnapshotModel
    {
        public string session_id { get; set; }
        public List<PIDSnapshotModel> list { get; set; }
    }
   

    public class PidSnapshot
    {
        public int id { get; set; }
        /// <summary>
        /// An int that shares its name with the pid_snapshot_record class; it holds a number, not
        /// an instance of that class.
        /// </summary>
        public int pid_snapshot_record { get; set; }
        public string code { get; set; }
        public string value { get; set; }
    }

    public class PidWriteRecordMainRoot
    {
        public List<PidWriteRecord> pid_write_records { get; set; }
    }
}
