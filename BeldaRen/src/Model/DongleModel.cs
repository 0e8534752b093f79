namespace BeldaRen.Model
{
    /// <summary>
    /// A dongle found on the network: its name and the address to connect to.
    /// </summary>
    public class DongleModel
    {
        public string DongleName { get; set; }
        public string IpAddress { get; set; }
    }
}
