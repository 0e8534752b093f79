/*
 * Maps each node to the software package that should be downloaded onto it. On disposal it
 * disposes every package held in the current dictionary.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    using System.Collections.Generic;
    using Torronix.ApciPlus.Architecture.Entities;

    public class DownloadSpecification : IDownloadSpecification
    {
        private IDictionary<INode, ISoftwarePackage> packages = new Dictionary<INode, ISoftwarePackage>();

        public IDictionary<INode, ISoftwarePackage> Packages
        {
            get { return packages; }
            // Replacing the dictionary means Dispose later acts on the new one. Packages left in
            // the old dictionary are not disposed by this class.
            set { packages = value; }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<INode, ISoftwarePackage> software in this.packages)
            {
                software.Value.Dispose();
            }
        }
    }
}
