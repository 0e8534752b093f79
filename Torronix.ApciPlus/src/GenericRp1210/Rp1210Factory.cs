/*
 * Chooses an RP1210 loader from the driver DLL path. Only a Vocom II driver path gets a
 * TCP/IP-based RP1210 client; any other path gets null.
 */
using Torronix.ApciPlus.GenericRp1210;
using Torronix.Vocom2Rp1210Client;

namespace Torronix.ApciPlus.GenericRp1210
{
    public static class Rp1210Factory
    {
        public static IRp1210DynamicLoader CreateRp1210DynamicLoader(string dllPath, string rp1210Version)
        {
            // The match ignores case and only checks the end of the path, so any directory holding
            // vcomii32.dll matches. The rp1210Version argument does not affect the choice.
            if (dllPath.ToLower().EndsWith(@"vcomii32.dll"))
                return new global::Torronix.Vocom2Rp1210Client.Rp1210OnTcpIp();
            return null;
        }

        public static IRp1210DynamicLoader GetRp1210onTcpIp()
        {
            return new global::Torronix.Vocom2Rp1210Client.Rp1210OnTcpIp();
        }
    }
}
