/*
 * Turns a software size into a millisecond limit, Gradient times size plus Offset, capped at
 * uint.MaxValue. An Offset of uint.MaxValue or null software also yields that cap.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    public class LinearTimeoutExpressionMs
    {
        internal LinearTimeoutExpressionMs() { }

        public double Offset { get; set; }

        public double Gradient { get; set; }

        public uint GetMaximum(ISoftware software)
        {
            if (Offset == uint.MaxValue) { return uint.MaxValue; }
            if (software == null) { return uint.MaxValue; }
            // For example, Gradient 0.5, size 1000 and Offset 200 give 700. The cast below drops
            // any fraction.
            var candidate = Gradient * software.TotalUncompressedSize + Offset;
            if (candidate > uint.MaxValue) { return uint.MaxValue; }
            return (uint)candidate;
        }
    }
}
