/*
 * Contract for downloading files by id while reporting percentage progress.
 */
using System;
using System.Collections.Generic;

namespace Torronix.Apis.Fido
{

    public interface IFileDownloader
    {
        IObservable<int> DownloadFiles(List<string> fileIds);
    }
}
