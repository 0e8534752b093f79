/*
 * Progress estimate for a task that cannot tell how far it has come: nothing until it is done.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal class BinaryProgressTracker : IProgress
    {
        public uint EstimatePercentageDone()
        {
            return 0;
        }

        public uint EstimateBasisPointsDone()
        {
            return 0;
        }
    }
}
