/*
 * How far a task has come, kept in basis points (10000 is done), with optional details that the
 * task attaches for its reader.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal class Progress
    {
        private readonly int basisPoints;

        /// <param name="percentage">Progress in percent (0..100).</param>
        public Progress(int percentage)
            : this(percentage, false)
        {
        }

        /// <param name="value">Progress in basis points when isBasisPoints is true, else in percent.</param>
        /// <param name="isBasisPoints">Whether value is in basis points.</param>
        public Progress(int value, bool isBasisPoints)
            : this(value, isBasisPoints, null)
        {
        }

        /// <param name="value">Progress in basis points when isBasisPoints is true, else in percent.</param>
        /// <param name="isBasisPoints">Whether value is in basis points.</param>
        /// <param name="details">Task specific details of the progress.</param>
        public Progress(int value, bool isBasisPoints, object details)
        {
            basisPoints = isBasisPoints ? value : value * 100;
            Details = details;
        }

        /// <summary>
        /// The same details as the given progress, with another amount done.
        /// </summary>
        public Progress(Progress progress, int basisPoints)
            : this(basisPoints, true, progress.Details)
        {
        }

        public int Percentage
        {
            get { return basisPoints / 100; }
        }

        public object Details { get; }
    }
}
