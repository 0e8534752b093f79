/*
 * Hardware module with a field number, chosen when both SerialNumber and FieldNumber appear.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class Tea2HardwareModule : HardwareModule
    {
        public string FieldNumber { get; set; }
    }
}
