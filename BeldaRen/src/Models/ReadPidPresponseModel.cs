namespace BeldaRen.Models
{
    /// <summary>
    /// One live value read from an ECU: the parameter it answers, the read status ("NOERROR" on
    /// success) and the value as text.
    /// </summary>
    public class ReadPidPresponseModel
    {
        public string pidNumber { get; set; }
        public string Status { get; set; }
        public string responseValue { get; set; }
    }
}
