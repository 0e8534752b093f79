using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    /// <summary>
    /// Progress of an ISO15765 software download, in percent.
    /// </summary>
    internal class Iso15765SoftwareDownloadProgressChangedArgs : SoftwareDownloadProgressChangedArgs
    {
        internal Iso15765SoftwareDownloadProgressChangedArgs(int progressPercentage) : base(progressPercentage)
        {
        }
    }
}
