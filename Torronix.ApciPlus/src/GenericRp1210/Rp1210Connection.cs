/*
 * Base of the carrier that an RP1210 adapter returns from ClientConnect. It holds the client id
 * and the adapter, and subclasses make the RP1210 calls for that client. Two carriers are equal
 * when they are of the same type, belong to equal adapters and have the same client id. The client
 * id can be replaced when the driver reconnects the client under a new id.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.Rp1210;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.GenericRp1210
{
    public abstract class Rp1210Connection : IRp1210Connection, IConnectionWithChangableClientId
    {
        protected short clientId;
        private readonly Rp1210Adapter rp1210Adapter;

        protected Rp1210Connection(short clientId, Rp1210Adapter rp1210Adapter)
        {
            this.clientId = clientId;
            this.rp1210Adapter = rp1210Adapter;
        }

        public IRp1210 Rp1210
        {
            get { return this.rp1210Adapter; }
        }

        public short ClientId
        {
            get { return this.clientId; }
        }

        /// <summary>
        /// Builds the driver specific command messages, for instance the ISO 15765 flow control
        /// setup; null when the driver has no such messages.
        /// </summary>
        internal IRp1210MessageFactory MessageFactory { get; set; }

        public abstract short ClientDisconnect();

        public abstract short SendMessage(byte[] clientMessage, int messageSize, short blockOnSend);

        public abstract int ReadMessage(byte[] apiMessage, int bufferSize, short blockOnRead);

        public abstract short ReadDetailedVersion(out string apiVersionInfo, out string dllVersionInfo, out string fwVersionInfo);

        public abstract short GetHardwareStatus(out byte[] clientInfo, short blockOnRequest);

        public abstract short SendCommand(short commandNumber, byte[] clientCommand, short messageSize);

        public abstract short GetLastErrorMsg(short errorCode, out int subErrorCode, out string description);

        void IConnectionWithChangableClientId.SetNewClientId(short clientId)
        {
            this.clientId = clientId;
        }

        public bool Equals(ICarrier other)
        {
            var otherConnection = other as Rp1210Connection;
            if (otherConnection == null || otherConnection.GetType() != this.GetType())
            {
                return false;
            }

            return this.clientId == otherConnection.clientId && this.rp1210Adapter.Equals(otherConnection.rp1210Adapter);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ICarrier);
        }

        public override int GetHashCode()
        {
            return this.clientId.GetHashCode() ^ this.rp1210Adapter.Rp1210Name.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} client {1}", this.rp1210Adapter, this.clientId);
        }
    }
}
