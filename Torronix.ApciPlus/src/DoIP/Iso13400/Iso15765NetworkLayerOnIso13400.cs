/*
 * Adapts an ISO 13400 network layer to the ISO 15765 USData interfaces. Requests from the ISO
 * 15765 side are forwarded with their addresses, and the physical or functional target type is
 * mapped across. Indications and confirmations from the ISO 13400 side are rebuilt as AI values,
 * given a mapped result and a tick timestamp, and passed to whatever handlers are subscribed. The
 * object serves as its own USData and USDataFF service.
 */
using Torronix.ApciPlus;
using Torronix.ApciPlus.Communication.Iso15765;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.Common.RP1210;
using Torronix.ApciPlus.Utilities;
using System;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class Iso15765NetworkLayerOnIso13400 : ICommunicationServices, IUSData, IUSDataFF, IReadErrorable
    {
        private readonly IIso13400NetworkLayer iso13400;
        private USDataFF.IndicationDelegate usdataFFIndication;
        private USData.IndicationDelegate usdataIndication;
        private USData.ConfirmDelegate confirm;

        public Iso15765NetworkLayerOnIso13400(IIso13400NetworkLayer iso13400)
        {
            this.iso13400 = iso13400;
            this.iso13400.Confirm += iso13400_Confirm;
            this.iso13400.Indication += iso13400_Indication;
        }

        private void iso13400_Indication(object sender, ushort sa, ushort ta, DoIp_TaType taType, byte[] messageData, uint length, DoIp_Result result)
        {
            // Any target type other than Physical maps to Functional.
            AI ai = new AI(sa, ta, taType == DoIp_TaType.Physical? TAType.Physical : TAType.Functional);
            if (usdataIndication != null)
            {
                // Casting DateTime.Now.Ticks to uint keeps only its low 32 bits, so the timestamp
                // wraps every 2^32 ticks, about 429 seconds.
                usdataIndication(MessageType.Diagnostics, ai, messageData, length, Iso13400Utility.DoipResultToResult(result), (uint)DateTime.Now.Ticks);
            }
        }

        private void iso13400_Confirm(object sender, ushort sa, ushort ta, DoIp_TaType taType, DoIp_Result result, Exception exception)
        {
            AI ai = new AI(sa, ta, taType == DoIp_TaType.Physical ? TAType.Physical : TAType.Functional);
            if (confirm != null)
            {
                // The handler gets an exception only for a result other than Ok, and that
                // exception wraps the layer's own exception as its inner one.
                confirm(MessageType.Diagnostics, ai, Iso13400Utility.DoipResultToResult(result), (uint)DateTime.Now.Ticks, result == DoIp_Result.Ok ? null : new DoipNegativeConfirmException(result, exception));
            }
        }

        #region Implementation of ICommunicationServices

        public bool IsConnected
        {
            // Reports connected whatever the state of the underlying ISO 13400 layer.
            get { return true; }
        }
        public IUSData USData
        {
            get { return this; }
        }

        public IUSDataFF USDataFF
        {
            get { return this; }
        }

        public int MaxMessageLength
        {
            get { return int.MaxValue; }
        }

        #endregion

        #region Implementation of IUSData

        event USData.IndicationDelegate IUSData.Indication
        {
            add { usdataIndication += value; }
            remove { usdataIndication -= value; }
        }

        event USData.ConfirmDelegate IUSData.Confirm
        {
            add { confirm += value; }
            remove { confirm -= value; }
        }

        void IUSData.Request(MessageType messageType, AI ai, byte[] messageData, uint length)
        {
            iso13400.Request(ai.SA, ai.TA, (ai.TAType == TAType.Physical)?DoIp_TaType.Physical:DoIp_TaType.Functional, messageData, length);
        }

        #endregion

        #region Implementation of IUSDataFF

        event USDataFF.IndicationDelegate IUSDataFF.Indication
        {
            add { usdataFFIndication += value; }
            remove { usdataFFIndication -= value; }
        }

        #endregion
        public Exception GetReadError(uint timeIntervalMs)
        {
            // Read errors are available only when the underlying layer is an Rp1210Handler;
            // otherwise null is returned.
            var r = iso13400 as Rp1210Handler;
            return r == null ? null : r.GetReadError(timeIntervalMs);
        }
    }
}
