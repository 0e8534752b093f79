namespace BeldaRen.Models
{
    /// <summary>
    /// The headers and protocol that the dongle uses to talk to one ECU.
    /// </summary>
    public class BlockCommunicationModel
    {
        public string txHeader { get; set; }
        public string rxHeader { get; set; }
        public string protocol { get; set; }
    }
}
