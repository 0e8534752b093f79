/*
 * ISO 11898 data link on an RP1210 client: sends and receives single CAN frames. A frame is sent
 * as the RP1210 message [CAN type][identifier, 4 bytes, most significant first][data]. A received
 * message starts with a 4-byte time stamp; on an ISO 15765 client one byte follows that tells
 * whether it is a received frame (the other indications are not frames and are skipped), on a CAN
 * client with echo on one byte follows that marks the echo of an own frame (skipped); then come
 * the CAN type, the identifier and the data, as when sending. Received frames are raised through
 * L_Data.Indication.
 */
using System;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.GenericRp1210;
using Torronix.ApciPlus.Handlers.Common.RP1210;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.Rp1210
{
    internal class DatalinkLayerHandler : Rp1210Handler, ILogicalLinkControlServices
    {
        private const int TimeStampLength = 4;
        private const int CanIdLength = 4;

        private readonly L_DataServer l_DataServer;
        private readonly bool isIso15765Client;
        private readonly bool hasEchoByte;

        public enum Primitive
        {
            Request,
            Confirm,
            Indication
        }

        public DatalinkLayerHandler(IConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
            IConnection connection = connectionInfo.Connection;
            this.isIso15765Client = connection.Protocol is Iso15765NetworkLayer;
            var adapterSettings = connection.Settings.AdapterSettings as Rp1210AdapterSettingsBase;
            this.hasEchoByte = !this.isIso15765Client && adapterSettings != null && adapterSettings.EchoOn;
            this.l_DataServer = new L_DataServer(this, new DoubleLog(LogOffice.ApplicationLog.GetTea2PlusCanCommunicationLoggerName(connection)));
            this.StartReading();
        }

        public IL_Data L_Data
        {
            get { return this.l_DataServer; }
        }

        /// <summary>
        /// Sends one frame; a failing send throws an Rp1210Exception.
        /// </summary>
        internal void SendFrame(Identifier identifier, byte dlc, byte[] data, bool block)
        {
            var message = new byte[1 + CanIdLength + dlc];
            message[0] = (byte)(identifier.ExtensionFlag != 0 ? CanType.ExtendedCan : CanType.StandardCan);
            uint value = identifier.Value;
            message[1] = (byte)(value >> 24);
            message[2] = (byte)(value >> 16);
            message[3] = (byte)(value >> 8);
            message[4] = (byte)value;
            Array.Copy(data, 0, message, 1 + CanIdLength, dlc);

            short ret = this.Rp1210Connection.SendMessage(message, message.Length, (short)(block ? 1 : 0));
            if (ret != 0)
            {
                throw this.RecordError(Rp1210Function.SendMessage, ret);
            }
        }

        protected override void HandleMessage(byte[] message, int length)
        {
            int index = TimeStampLength;
            if (this.isIso15765Client)
            {
                if (length <= index || message[index] != (byte)Iso15765IndicationStatus.ActualMessage)
                {
                    return;
                }

                index++;
            }
            else if (this.hasEchoByte)
            {
                if (length <= index || message[index] != 0)
                {
                    return;
                }

                index++;
            }

            if (length < index + 1 + CanIdLength)
            {
                return;
            }

            uint timeStamp = (uint)((message[0] << 24) | (message[1] << 16) | (message[2] << 8) | message[3]);
            bool extended = message[index] == (byte)CanType.ExtendedCan || message[index] == (byte)CanType.ExtendedCanIso15765Extended;
            uint value = (uint)((message[index + 1] << 24) | (message[index + 2] << 16) | (message[index + 3] << 8) | message[index + 4]);
            index += 1 + CanIdLength;

            int dlc = Math.Min(length - index, 8);
            var data = new byte[dlc];
            Array.Copy(message, index, data, 0, dlc);
            this.l_DataServer.Indicate(new Identifier(value, extended), (byte)dlc, data, timeStamp);
        }
    }
}
