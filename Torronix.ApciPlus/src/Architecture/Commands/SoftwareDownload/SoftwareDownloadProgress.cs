/*
 * Mutable pair holding the latest progress args and the completion args of a software download.
 * Either one may be null, since nothing checks them.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    public class SoftwareDownloadProgress : ISoftwareDownloadProgress
    {
        public SoftwareDownloadProgress(SoftwareDownloadProgressChangedArgs progressChange, SoftwareDownloadAsyncCompletedArgs result)
        {
            Progress = progressChange;
            Result = result;
        }

        public ISoftwareDownloadProgressChangedArgs Progress
        {
            get;
            set;
        }

        public ISoftwareDownloadAsyncCompletedArgs Result
        {
            get; 
            set;
        }
    }
}
