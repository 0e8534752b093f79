/*
 * The indexes of one measurement on a time monitor: the measurement itself (Duration) and its
 * start and end points. -1 means not reserved.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal class Measurement
    {
        public Measurement(int duration, int start, int end)
        {
            Duration = duration;
            Start = start;
            End = end;
        }

        public int Duration { get; set; }

        public int Start { get; set; }

        public int End { get; set; }
    }
}
