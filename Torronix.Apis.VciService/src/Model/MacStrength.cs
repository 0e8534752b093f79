/*
 * Pairs a MAC address with an integer signal strength, as SlpParser fills it from a packet.
 */
using System.Net.NetworkInformation;

namespace Torronix.Apis.VciService.Model
{
    public class MacStrength
    {
        public PhysicalAddress Mac { get; set; }
        public int Strength { get; set; }
    }
}
