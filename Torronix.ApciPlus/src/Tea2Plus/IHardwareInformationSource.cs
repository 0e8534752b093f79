/*
 * Data source looking up hardware information and assembly data by a hardware part number string.
 */
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IHardwareInformationSource : IDataSource
    {
        IHardwareInformation GetHardwareInformation(string hardwarePartnumber);
        IAssembly GetAssembly(string hardwarePartnumber);
    }
}
