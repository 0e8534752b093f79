/*
 * A received frame with an unrecognised command: it keeps the length and client id, and throws if
 * serialized.
 */
using System;

namespace Torronix.Vocom2Rp1210Client
{
   public class UnknownMessage : Rp1210Message
   {
      public UnknownMessage(int length, int clientId) : base(length, clientId, default(Rp1210StreamCommand)) { }
      public override byte[] GetMessageBytes()
      {
         throw new NotSupportedException("An unknown message cannot be serialized.");
      }
   }
}
