/*
 * Parses an authentication request frame out of a received byte range into an AuthReqMsg1, and can
 * write that message back out as bytes. CreateAuthRequestReturn reads the fields in a fixed order,
 * all big-endian. First come version, type, a 2-byte length, a 2-byte sign algorithm and a 2-byte
 * signature length. Then come the signature, a 4-byte nonce, and three length-prefixed fields:
 * certificate, firmware version and serial number. Each offset depends on the lengths read before
 * it. Before each variable field is copied, Fits checks it against the end of the given range, and
 * any field that would overrun makes the parse return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.AuthService;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
   // represents an authentication request
   public class AuthRequestReturn 
   {
      // private variables
      AuthReqMsg1 _authReqMsg = null;
      /// <summary>
      /// Keeps the array built by the most recent GetMessageBytes call; it is rebuilt on every
      /// call.
      /// </summary>
      private byte[] messageBytes;

      #region public variables
      public static AuthRequestReturn CreateAuthRequestReturn(byte[] data, int startIndex, int length)
      {
         // 18 bytes is the smallest possible frame: 8 bytes of header, algorithm and signature
         // length, a 4-byte nonce and three 2-byte length fields, with every variable field empty.
         // Shorter input returns null before anything is read.
         if (length < 8 + 2 + 4 + 2 + 2)
         {
            return null;
         }
         byte[] reqMessage = new byte[length];
         // Array.Copy throws if data holds fewer than startIndex + length bytes, so callers must
         // pass a range that lies inside data.
         Array.Copy(data, startIndex, reqMessage, 0, length);
         String s = Convert.ToBase64String(reqMessage);
         int index = startIndex;
         AuthReqMsg1 authReqMsg1 = new AuthReqMsg1();
         {
            authReqMsg1.header = new AuthMsgHeader();
            authReqMsg1.header.version = data[index];
            authReqMsg1.header.type = data[index + 1];
            authReqMsg1.header.length = (UInt16)BitConverterEx.ToUInt64BigEndian(data, index + 2, 2);
         }
         // Only the header's declared length is compared with the given range; the field bounds
         // below are checked against startIndex + length, not against the header value.
         if (authReqMsg1.header.length > length)
         {
            return null;
         }
         authReqMsg1.sign_algorithm = (UInt16)BitConverterEx.ToUInt64BigEndian(data, index + 4, 2); ;
         authReqMsg1.sign_length = (UInt16)BitConverterEx.ToUInt64BigEndian(data, index + 6, 2); ;

         UInt16 sig_length = (UInt16)authReqMsg1.sign_length;
         int end = startIndex + length;

         // The check covers the signature plus the 4-byte nonce and the 2-byte certificate length
         // that follow it, so both reads below stay in range. Example: startIndex 0 and sig_length
         // 32 put the signature at 8 to 39, the nonce at 40 to 43, the certificate length at 44 to
         // 45, and the certificate at 46.
         if (!Fits(index + 4 + 4, sig_length + 4 + 2, end))
         {
            return null;
         }

         authReqMsg1.signature = new byte[sig_length];
         Array.Copy(data, index + 4 + 4, authReqMsg1.signature, 0, sig_length);
         authReqMsg1.nonce = (UInt32)BitConverterEx.ToUInt64BigEndian(data, index + 4 + 4 + sig_length, 4);

         authReqMsg1.vocom_pemcert_length = (UInt16)BitConverterEx.ToUInt64BigEndian(data, index + 4 + 4 + sig_length + 4, 2);

         // Covers the certificate together with the 2-byte firmware length read right after it.
         if (!Fits(index + 4 + 4 + sig_length + 6, authReqMsg1.vocom_pemcert_length + 2, end))
         {
            return null;
         }

         authReqMsg1.vocom_pemcert = new byte[authReqMsg1.vocom_pemcert_length];
         Array.Copy(data, index + 4 + 4 + sig_length + 6, authReqMsg1.vocom_pemcert, 0, authReqMsg1.vocom_pemcert_length);

         authReqMsg1.firmware_version_length = (UInt16)BitConverterEx.ToUInt64BigEndian(data, index + 4 + 4 + sig_length + 6 + authReqMsg1.vocom_pemcert_length, 2);

         // Covers the firmware bytes together with the 2-byte serial-number length that follows
         // them.
         if (!Fits(index + 4 + 4 + sig_length + 6 + authReqMsg1.vocom_pemcert_length + 2, authReqMsg1.firmware_version_length + 2, end))
         {
            return null;
         }

         authReqMsg1.firmware_version = new byte[authReqMsg1.firmware_version_length];
         Array.Copy(data, index + 4 + 4 + sig_length + 6 + authReqMsg1.vocom_pemcert_length + 2, authReqMsg1.firmware_version, 0, authReqMsg1.firmware_version_length);

         authReqMsg1.serial_number_length = (UInt16)BitConverterEx.ToUInt64BigEndian(data, index + 4 + 4 + sig_length + 6 + authReqMsg1.vocom_pemcert_length + 2 + authReqMsg1.firmware_version_length, 2); ;

         // The serial number is the last field, so only its own bytes need to fit. Bytes after it
         // inside the range are ignored.
         if (!Fits(index + 4 + 4 + sig_length + 6 + authReqMsg1.vocom_pemcert_length + 2 + authReqMsg1.firmware_version_length + 2, authReqMsg1.serial_number_length, end))
         {
            return null;
         }

         authReqMsg1.serial_number = new byte[authReqMsg1.serial_number_length];
         Array.Copy(data, index + 4 + 4 + sig_length + 6 + authReqMsg1.vocom_pemcert_length + 2 + authReqMsg1.firmware_version_length + 2, authReqMsg1.serial_number, 0, authReqMsg1.serial_number_length);

         AuthRequestReturn authRequestReturn1 = new AuthRequestReturn(authReqMsg1);
         return authRequestReturn1;
      }

      private static bool Fits(int offset, int count, int end)
      {
         // Checks offset + count <= end as offset <= end - count, which avoids overflowing the
         // sum. Negative offsets or counts fail. Example: offset 46, count 10 and end 50 fail,
         // because 46 > 40.
         return offset >= 0 && count >= 0 && offset <= end - count;
      }

      // Constructor
      public AuthRequestReturn(AuthReqMsg1 authReqMsg1)
      {
         this.AuthReqMsg = authReqMsg1;
      }


      /// <summary>
      /// Maps sign algorithm 1 to a 32-byte signature; every other value gives 0.
      /// </summary>
      public static int GetSignatureSize(UInt16 signAlgorithm)
      {
         if (signAlgorithm == 1)
         {
            return 32;
         }
         return 0;
      }

      public AuthReqMsg1 AuthReqMsg
      {
         get
         {
            return _authReqMsg;
         }
         set
         {
            _authReqMsg = value;
         }
      }

      // public methods
      public byte[] GetMessageBytes()
      {
         // Requires AuthReqMsg and all of its arrays to be set, or this throws. Multi-byte values
         // come from BitConverter.GetBytes, so their byte order is the machine's own, and each
         // field's width follows its declared type.
         List<byte> ret = new List<byte>();
         ret.Add(_authReqMsg.header.version);
         ret.Add(_authReqMsg.header.type);
         ret.AddRange(BitConverter.GetBytes(_authReqMsg.header.length));
         ret.AddRange(BitConverter.GetBytes(_authReqMsg.sign_algorithm));
         ret.AddRange(_authReqMsg.signature);
         ret.AddRange(BitConverter.GetBytes(_authReqMsg.nonce));
         ret.AddRange(BitConverter.GetBytes(_authReqMsg.vocom_pemcert_length));
         ret.AddRange(_authReqMsg.vocom_pemcert);
         ret.AddRange(BitConverter.GetBytes(_authReqMsg.firmware_version_length));
         ret.AddRange(_authReqMsg.firmware_version);
         ret.AddRange(BitConverter.GetBytes(_authReqMsg.serial_number_length));
         ret.AddRange(_authReqMsg.serial_number);

         messageBytes = ret.ToArray();

         return messageBytes;
      }
      

      public override string ToString()
      {
         // Formats the bytes from a fresh GetMessageBytes call, so the same preconditions apply to
         // logging this object.
         return string.Format("AuthRequestReturn:{1}, tData={0}", new FormattedArray<byte>("{0:X2}", GetMessageBytes()), base.ToString());
      }
      #endregion
   }

}
