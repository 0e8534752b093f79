/*
 * Reports a detected SAE J1587 bus; it carries only its protocol, whose name ToString returns.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public class J1587Result : IJ1587Result
    {
        public IProtocol Protocol
        {
            get { return Communication.SaeJ1587.Protocol; }
        }

        public override string ToString()
        {
            return Protocol.Name;
        }
    }
}
