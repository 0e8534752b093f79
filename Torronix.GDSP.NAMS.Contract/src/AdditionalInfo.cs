/*
 * A named extra value with its type, all kept as strings.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class AdditionalInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
