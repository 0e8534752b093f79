/*
 * Base module with part number and type, chosen when no marker property appears.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class Module
    {
        public string PartNumber { get; set; }
        public ModuleType Type { get; set; }
    }
}
