/*
 * Immutable snapshot of a download step and the byte count reached. It has value equality over
 * both fields.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    using System;

    public class SoftwareDownloadDetails : ISoftwareDownloadDetails
    {
        internal SoftwareDownloadDetails(ProgrammingTask step, uint totalBytesDownloaded)
        {
            Step = step;
            TotalBytesDownloaded = totalBytesDownloaded;
        }

        public ProgrammingTask Step
        {
            get;
            private set;
        }

        public uint TotalBytesDownloaded
        {
            get;
            private set;
        }

        public override bool Equals(object other)
        {
            // An object that is not a SoftwareDownloadDetails becomes null through the cast, so it
            // compares unequal.
            return this.Equals(other as SoftwareDownloadDetails);
        }

        public bool Equals(ISoftwareDownloadDetails other)
        {
            if (other == null)
            {
                return false;
            }

            return this.Step == other.Step &&
                   this.TotalBytesDownloaded == other.TotalBytesDownloaded;
        }

        public override int GetHashCode()
        {
            // XOR of the two field hashes. Instances that are equal under Equals share both
            // fields, so they share this hash.
            return Step.GetHashCode() ^
                   TotalBytesDownloaded.GetHashCode();
        }
    }
}
