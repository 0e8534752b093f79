namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    /// <summary>
    /// The stage a software download has reached, reported with its progress.
    /// </summary>
    public interface ISoftwareDownloadStage
    {
    }
}
