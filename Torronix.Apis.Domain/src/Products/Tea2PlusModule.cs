/*
 * Declares a module subtype that passes its type and part number unchanged to Module.
 */
namespace Torronix.Apis.Domain.Products
{
    public class Tea2PlusModule : Module
    {
        public Tea2PlusModule(ModuleType type, string partNumber) : base(type, partNumber)
        {
        }
    }
}
