using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
    /// <summary>
    /// Traffic log entry for what the ISO 15765-2 network layer reports back: the result of a
    /// sent message (Confirm), the first frame of an incoming message (Indication) or a complete
    /// incoming message (Received). Examples: "CON f1 PHYS 10 Ok", "FF  10 PHYS f1 (time stamp
    /// 1200)", "IND 10 PHYS f1 [62 f1 90 ...] (time stamp 1250)".
    /// </summary>
    internal class Iso157652MessageReceive
    {
        internal enum Primitive
        {
            Confirm,
            Indication,
            Received
        }

        private readonly Primitive primitive;
        private readonly AI ai;
        private readonly Result result;
        private readonly byte[] messageData;
        private readonly uint length;
        private readonly uint timeStamp;

        internal Iso157652MessageReceive(Primitive primitive, AI ai, Result result)
        {
            this.primitive = primitive;
            this.ai = ai;
            this.result = result;
        }

        internal Iso157652MessageReceive(Primitive primitive, AI ai, uint timeStamp)
        {
            this.primitive = primitive;
            this.ai = ai;
            this.timeStamp = timeStamp;
        }

        internal Iso157652MessageReceive(Primitive primitive, AI ai, byte[] messageData, uint length, uint timeStamp)
        {
            this.primitive = primitive;
            this.ai = ai;
            this.messageData = messageData;
            this.length = length;
            this.timeStamp = timeStamp;
        }

        public override string ToString()
        {
            switch (primitive)
            {
                case Primitive.Confirm:
                    return string.Format("CON {0} {1}", ai, result);
                case Primitive.Indication:
                    return string.Format("FF  {0} (time stamp {1})", ai, timeStamp);
                default:
                    return string.Format("IND {0} {1} (time stamp {2})", ai,
                        ByteArrayStringFormatter.ByteArrayToFormattedString(messageData, (int)length, true), timeStamp);
            }
        }
    }
}
