using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using ApciSoftwareDownloadAsyncCompletedArgs = Torronix.ApciPlus.Architecture.Commands.SoftwareDownload.ISoftwareDownloadAsyncCompletedArgs;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    /// <summary>
    /// Completion of an ISO15765 software download, carrying the APCI error, the cancel flag and the
    /// programming results of the downloaded node.
    /// </summary>
    internal class Iso15765SoftwareDownloadAsyncCompletedArgs : SoftwareDownloadAsyncCompletedArgs
    {
        internal Iso15765SoftwareDownloadAsyncCompletedArgs(ApciSoftwareDownloadAsyncCompletedArgs args, Node node)
            : base(args.Error, args.Cancelled)
        {
            Results = new Iso15765SoftwareDownloadResults(args.Results, node);
        }
    }
}
