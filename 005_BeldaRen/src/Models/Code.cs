namespace BeldaRen.Models
{
    /// <summary>
    /// A live parameter of the PID data set: its code and short name.
    /// </summary>
    public class Code
    {
        public string code { get; set; }
        public string short_name { get; set; }
    }
}
