/*
 * Builds the client-connect request: the 10-byte Rp1210Message header, a 2-byte big-endian
 * packetizing flag, and the protocol name as ISO-8859-1 bytes with no terminator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
   /// <summary>
   /// The client connect request sent to the Rp1210 adapter.
   /// </summary>
   public class ClientConnectSend : Rp1210Message
   {

      public ClientConnectSend(int clientId, int isPacketizingIncommingMsgs, string protocol)
          : base(10 + 2 + Rp1210Message.CalcLength(protocol), clientId, Rp1210StreamCommand.ClientConnect)
      {
         // The flag is an int but is written as 2 bytes, so only its low 16 bits reach the wire.
         this.IsPacketizingIncomingMsgs = isPacketizingIncommingMsgs;
         this.ProtocolString = protocol;
      }

      public ClientConnectSend(int length, int clientId, Rp1210StreamCommand cmd, byte[] data) 
         : base(length, clientId, cmd)
      {
      }

      public int IsPacketizingIncomingMsgs { get; set; }

      public string ProtocolString { get; set; }
      public override byte[] GetMessageBytes()
      {
         // Command and Length are reset at every serialization, so a value changed through the
         // setters or passed to the constructor is replaced before the header is written.
         this.Command = Rp1210StreamCommand.ClientConnect;
         byte[] protocolBytes = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(this.ProtocolString);
         // Example: protocol "J1939" encodes to 5 bytes, so Length = 10 + 2 + 5 = 17.
         this.Length =  10 + 2 + protocolBytes.Length;

         List<byte> ret = new List<byte>();

         this.AddBaseBytes(ret);
         BitConverterEx.AddBytesToListBigEndian(ret, (UInt64)this.IsPacketizingIncomingMsgs, 2);
         ret.AddRange(protocolBytes);

         // AddBaseBytes writes 10 header bytes. A count other than Length means the header and
         // body sizes disagree, and this throws rather than send a malformed frame.
         if (this.Length != ret.Count)
         {
            throw new Exception("Mismatch in Length! Why???");
         }

         return ret.ToArray();
      }
      public override string ToString()
      {
         return string.Format("[Send:{2}, IsPacketizingIncomingMsgs={0}, ProtocolString={1}]", this.IsPacketizingIncomingMsgs, this.ProtocolString, base.ToString());
      }
   }
}
