/*
 * A hardware module with no fields of its own, compared and printed by type, part number and
 * serial.
 */
namespace Torronix.Apis.Domain.Products
{
    public class Tea2PlusHardwareModule : HardwareModule
    {
        public Tea2PlusHardwareModule(ModuleType type, string partNumber, string serialNumber) : base(type, partNumber, serialNumber)
        {
        }
    }
}
