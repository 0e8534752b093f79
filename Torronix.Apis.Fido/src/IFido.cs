/*
 * Server access used by FileDownloader: a metadata lookup for several files and a chunked download
 * of one file of known size.
 */
using System;
using System.Collections.Generic;

namespace Torronix.Apis.Fido
{

    public interface IFido
    {
        List<FileInfo> GetFileInformation(List<string> fileIds);
        IObservable<byte[]> DownloadFile(string fileId, int fileSize);
    }
}
