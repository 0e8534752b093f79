/*
 * Reports progress at two resolutions. A basis point is one hundredth of a percent, so 50 percent
 * done is 5000 basis points and complete is 10000.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System;

    internal interface IProgress
    {
        /// <value>
        /// How large percentage of this task is done? (0..100)
        /// </value>
        uint EstimatePercentageDone();

        /// <value>
        /// How much is this task done? (0..1 in basis points)
        /// </value>
        uint EstimateBasisPointsDone();
    }
}
