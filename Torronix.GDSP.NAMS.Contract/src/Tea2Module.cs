namespace Torronix.GDSP.NAMS.Contract
{
    /// <summary>
    /// Chosen when FieldNumber is present without a SerialNumber.
    /// </summary>
    public class Tea2Module : Module
    {
        /// <summary>
        /// Only used for TEA2 systems.
        /// </summary>
        public string FieldNumber { get; set; }
    }
}
