using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    /// <summary>
    /// Progress of a TEA2 software download, in percent.
    /// </summary>
    internal class J1587SoftwareDownloadProgressChangedArgs : SoftwareDownloadProgressChangedArgs
    {
        public J1587SoftwareDownloadProgressChangedArgs(int progressPercentage) : base(progressPercentage)
        {
        }
    }
}
