/*
 * Builds a fixed five-byte init-auth frame: version, type, the header length as two big-endian
 * bytes, and then mode. The array is built once in the constructor and GetMessageBytes returns
 * that same array, so a caller's changes to it appear in later calls.
 */
using System;
using Torronix.ApciPlus.AuthService;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
   public class InitAuthSend
   {
      public InitAuthSend(AuthInitReqMsg initReqMsg)
      {
         Data = new byte[5];
         Data[0] = initReqMsg.header.version;
         Data[1] = initReqMsg.header.type;
         Array.Copy(BitConverterEx.GetBytesMSBFirst(initReqMsg.header.length,2), 0, Data, 2, 2);
         Data[4] = initReqMsg.mode;
      }

      public byte[] Data { get; private set; }

      public byte[] GetMessageBytes()
      {
         return Data;
      }

      public override string ToString()
      {
         return string.Format("InitAutSend:{1}, tData={0}", new FormattedArray<byte>("{0:X2}", Data), base.ToString());
      }
   }
}
