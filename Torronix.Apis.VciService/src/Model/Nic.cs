/*
 * Holds a name and an IPv4 address text, both as plain settable strings.
 */
namespace Torronix.Apis.VciService.Model
{
    public class Nic
    {
        public string Name { get; set; }
        public string IpV4Address { get; set; }

    }
}
