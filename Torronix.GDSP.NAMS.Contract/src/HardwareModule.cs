/*
 * Module with a serial number. ModuleConverter picks it when SerialNumber is present without
 * FieldNumber.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class HardwareModule : Module
    {
        public string SerialNumber { get; set; }
    }
}
