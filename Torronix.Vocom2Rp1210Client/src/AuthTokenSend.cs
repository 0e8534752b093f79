/*
 * Writes an AuthRespMsg as one byte array for sending. Every multi-byte field is written
 * most-significant byte first, with a fixed width. The variable fields are the signature, the auth
 * certificate and the OCSP response, and each is written in full.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.AuthService;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
   public class AuthTokenSend
   {
      private byte[] messageBytes;
      private AuthRespMsg _authRespMsg;

      public AuthTokenSend(AuthRespMsg authRespMsg)
      {
         this.AuthRespMsg = authRespMsg;
      }
      public AuthRespMsg AuthRespMsg
      {
         get
         {
            return _authRespMsg;
         }
         set
         {
            _authRespMsg = value;
         }
      }
      #region public methods
      /// <summary>
      /// Fixed widths give 29 bytes plus the three arrays. The length fields are written as stored
      /// and are not worked out from the array sizes, so the caller must keep sign_length,
      /// auth_cert_length and ocsp_response_length equal to the lengths of their arrays.
      /// </summary>
      public byte[] GetMessageBytes()
      {
         List<byte> ret = new List<byte>();
         ret.Add(_authRespMsg.header.version);
         ret.Add(_authRespMsg.header.type);
         ret.AddRange(BitConverterEx.GetBytesMSBFirst(_authRespMsg.header.length, 2));
         ret.AddRange(BitConverterEx.GetBytesMSBFirst(_authRespMsg.sign_algorithm, 2));
         ret.AddRange(BitConverterEx.GetBytesMSBFirst(_authRespMsg.sign_length, 2));
         ret.AddRange(_authRespMsg.signature);
         ret.AddRange(BitConverterEx.GetBytesMSBFirst(_authRespMsg.nonce, 4));
         ret.AddRange(BitConverterEx.GetBytesMSBFirst(_authRespMsg.auth_cert_length, 2));
         ret.AddRange(_authRespMsg.auth_cert);
         ret.AddRange(BitConverterEx.GetBytesMSBFirst(_authRespMsg.ocsp_response_length, 2));
         ret.AddRange(_authRespMsg.ocsp_response);
         ret.Add(_authRespMsg.status);
         ret.AddRange(BitConverterEx.GetBytesMSBFirst(_authRespMsg.dt, 4));
         ret.AddRange(BitConverterEx.GetBytesMSBFirst(_authRespMsg.current_time, 8));
         
         messageBytes = ret.ToArray();

         return messageBytes;
      }

      #endregion

      public override string ToString()
      {
         return string.Format("AuthTokenSend:{1}, tData={0}", new FormattedArray<byte>("{0:X2}", GetMessageBytes()), base.ToString());
      }
   }
}
