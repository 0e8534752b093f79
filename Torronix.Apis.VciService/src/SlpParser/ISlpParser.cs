/*
 * Contract for turning a raw SLP byte packet into a VciDevice.
 */
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService.SlpParser
{
    public interface ISlpParser
    {
        VciDevice Parse(byte[] slpBytes);
    }
}
