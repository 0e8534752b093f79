/*
 * Received RP1210 DoIP frame whose first four bytes are a timestamp. The frame is parsed from
 * offset 4, and the log line is prefixed with the time in milliseconds.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400 {
    using Torronix.ApciPlus.Utilities;

    internal class DoipRp1210RcvMessage : DoipRcvMessageBase {
        readonly uint timestamp;

        public DoipRp1210RcvMessage(byte[] buffer, int length, int timestampweight)
            : base(buffer, 4, length - 4) {
            // For example, 5000 ticks at weight 1000 gives "[5000 ms]".
            this.timestamp = (uint)((double)BitConverterEx.ToUInt64(buffer, 0, 4, true) * timestampweight / 1000.0);
        }

        public override string ToString() {
            return this.FormatTimestamp() + base.ToString();
        }

        private string FormatTimestamp() {
            return "[" + this.timestamp.ToString() + " ms] ";
        }
    }
}
