/*
 * Three integers that together form a Tea2Plus node id.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class NodeName
    {
        public int Family { get; set; }
        public int Type { get; set; }
        public int Position { get; set; }
    }
}
