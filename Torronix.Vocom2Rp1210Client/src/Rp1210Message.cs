/*
 * Base for framed adapter messages. Every frame starts with a 10-byte big-endian header: a 4-byte
 * total length, a 2-byte client id and a 4-byte command. CreateMessageFromVocom2 reads that header
 * at currentIndex and builds the subclass matching the command, and it returns null while the
 * buffered bytes are too few for the header or for the declared length. Outgoing subclasses call
 * AddBaseBytes to write the header before their body in GetMessageBytes.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
   public abstract class Rp1210Message
   {
      protected Rp1210Message(int length, int clientId, Rp1210StreamCommand command)
      {
         Length = length;
         ClientId = clientId;
         Command = command;
      }

      public int Length { get; set; }

      public int ClientId { get; set; }

      public Rp1210StreamCommand Command { get; set; }

      public static Rp1210Message CreateMessageFromVocom2(byte[] receivedData, int currentIndex, int dataLength)
      {
         Log.Private.Debug(string.Format("Try create message DataLength: {0}, CurrentIndex: {1}", dataLength, currentIndex));

         // Example: 8 bytes buffered gives null, because the header alone needs 10.
         if (dataLength < 10)
         {
            return null;
         }

         // Length counts the whole frame, header included; ClientConnectSend sets it to 10 plus
         // its body size.
         int length = (int)BitConverterEx.ToUInt64BigEndian(receivedData, currentIndex, 4);
         // Example: a header declaring 30 bytes with only 20 available gives null, so the caller
         // can wait for more data.
         if (length > dataLength)
         {
            return null;
         }

         int clientId = (int)BitConverterEx.ToUInt64BigEndian(receivedData, 4 + currentIndex, 2);
         Rp1210StreamCommand command = (Rp1210StreamCommand)(uint)BitConverterEx.ToUInt64BigEndian(receivedData, 6 + currentIndex, 4);

         Log.Private.Debug(string.Format(" Received {0}, Client {1}, Length: {2}", command, clientId, length));
         switch (command)
         {
            case Rp1210StreamCommand.ClientConnect:
               return new ClientConnectReturn(length, clientId, command, receivedData, currentIndex);
            case Rp1210StreamCommand.ReadMessage:
               return new ReadMessageReturn(length, clientId, command, receivedData, currentIndex);
            case Rp1210StreamCommand.ReadDetailedVersion:
               return new ReadDetailedVersionReturn(length, clientId, command, receivedData, currentIndex);
            case Rp1210StreamCommand.SendCommand:
               return new SendCommandReturn(length, clientId, command, receivedData, currentIndex);
            case Rp1210StreamCommand.GetHardwareStatus:
               return new GetHardwareStatusReturn(length, clientId, command, receivedData, currentIndex);
            case Rp1210StreamCommand.Ioctl:
               return new IoctlReturn(length, clientId, command, receivedData, currentIndex);
            case Rp1210StreamCommand.SendMessage:
               return new SendMessageReturn(length, clientId, command, receivedData, currentIndex);
            case Rp1210StreamCommand.ClientDisconnect:
               return new ClientDisconnectReturn(length, clientId, command, receivedData, currentIndex);

            default:
               // The command is not kept; UnknownMessage stores the default command value along
               // with the length and client id.
               return new UnknownMessage(length, clientId);
         }
      }

      protected void AddBaseBytes(List<byte> bytes)
      {
         // Writes the 10 header bytes in the same layout CreateMessageFromVocom2 reads: length,
         // then client id, then command.
         BitConverterEx.AddBytesToListBigEndian(bytes, (ulong)Length, 4);
         BitConverterEx.AddBytesToListBigEndian(bytes, (ulong)ClientId, 2);
         BitConverterEx.AddBytesToListBigEndian(bytes, (ulong)Command, 4);
      }

      internal static readonly DoubleLog Log = new DoubleLog(typeof(Rp1210Message));
      public abstract byte[] GetMessageBytes();

      protected static int CalcLength(string fwVersion)
      {
         // Adds the 10-byte header size to the ISO-8859-1 byte count; "J1939" gives 15.
         return 10 + System.Text.Encoding.GetEncoding("iso-8859-1").GetByteCount(fwVersion);
      }

      public override string ToString()
      {
         return $"[ Length={Length}, ClientId={ClientId}, Command={Command}]";
      }
   }
}
