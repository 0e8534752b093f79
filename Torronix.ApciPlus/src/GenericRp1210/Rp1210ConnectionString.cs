/*
 * Builds the protocol string given to RP1210_ClientConnect: the RP1210 name of the protocol,
 * then a colon and the connect parameters separated by commas, e.g.
 * "ISO15765:Baud=500,Channel=1". A name that already carries a parameter after its colon, like
 * the DoIP UDP names, gets the further parameters after a comma.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.DoIP;

namespace Torronix.ApciPlus.GenericRp1210
{
    internal class Rp1210ConnectionString
    {
        private readonly string protocolName;
        private readonly List<Rp1210ConnectParameter> parameters = new List<Rp1210ConnectParameter>();

        public Rp1210ConnectionString(IProtocol protocol)
        {
            this.protocolName = GetRp1210Name(protocol);
        }

        public void AddRange(IEnumerable<Rp1210ConnectParameter> connectParameters)
        {
            this.parameters.AddRange(connectParameters);
        }

        public override string ToString()
        {
            if (this.parameters.Count == 0)
            {
                return this.protocolName;
            }

            string separator = this.protocolName.Contains(":") ? "," : ":";
            return this.protocolName + separator + string.Join(",", this.parameters.Select(p => p.ToString()));
        }

        /// <summary>
        /// The protocol name RP1210 uses for the protocol. Io runs on the ISO 15765 protocol.
        /// </summary>
        public static string GetRp1210Name(IProtocol protocol)
        {
            if (protocol is SaeJ1587)
            {
                return "J1708";
            }
            if (protocol is SaeJ1939)
            {
                return "J1939";
            }
            if (protocol is Iso15765NetworkLayer || protocol is Io)
            {
                return "ISO15765";
            }
            if (protocol is Iso11898DataLinkLayer)
            {
                return "CAN";
            }
            if (protocol is Iso13400UdpIPv4)
            {
                return "ISO13400_UDP:IPVERSION=4";
            }
            if (protocol is Iso13400UdpIPv6)
            {
                return "ISO13400_UDP:IPVERSION=6";
            }
            if (protocol is Iso13400NetworkLayer)
            {
                return "ISO13400_TCP";
            }

            throw new ArgumentException(string.Format("Protocol {0} has no RP1210 name.", protocol), "protocol");
        }
    }
}
