/*
 * Estimates the processing time for a piece of software as a straight line in its total
 * uncompressed size, using a fixed offset and gradient.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    using System;

    public class LinearSoftwareProcessingTime : ISoftwareProcessingTime
    {
        public LinearSoftwareProcessingTime(double offset, double gradient)
        {
            Offset = offset;
            Gradient = gradient;
        }

        public double Offset
        {
            get;
            private set;
        }

        public double Gradient
        {
            get; 
            private set;
        }

        public int GetEstimate(ISoftware software)
        {
            if (software == null)
            {
                throw new ArgumentNullException("software");
            }

            // For example, offset 2000 and gradient 0.5 with a size of 10000 give 7000. The cast
            // drops any fraction toward zero.
            return (int) (Offset + software.TotalUncompressedSize * Gradient);
        }
    }
}
