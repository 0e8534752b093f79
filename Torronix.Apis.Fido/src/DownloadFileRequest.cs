/*
 * Builds the body of a download call as the root MIME part of a multipart/related XOP message: the
 * opening boundary, the part headers, then a SOAP envelope naming the file and the byte offset to
 * resume from. A resumeByte of 0 asks for the file from its start.
 */
using System;

namespace Torronix.Apis.Fido
{

    // ReSharper disable once ClassNeverInstantiated.Global
    internal class DownloadFileRequest : FidoRequest
    {
        internal DownloadFileRequest(string fileId, int resumeByte = 0)
        {
            this.fileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
            this.resumeByte = resumeByte;
            // A random GUID string serves as the MIME boundary; FidoClient reads this property so
            // that the Content-Type header names the same boundary the body uses.
            Separator = Guid.NewGuid().ToString();
        }

        public string Separator { get; }


        // ReSharper disable once InconsistentNaming
        private readonly string fileId;

        // ReSharper disable once InconsistentNaming
        private readonly int resumeByte;

        /// <summary>
        /// The Content-ID here must equal the start parameter that FidoClient puts in Content-Type.
        /// Each call embeds a new header from BuildHeader with fresh GUIDs, while Separator stays
        /// the same.
        /// </summary>
        public override string ToString() => $"--{Separator}\r\nContent-ID: <http://tempuri.org/0>\r\n" +
                                                 "Content-Transfer-Encoding: 8bit\r\nContent-Type: application/xop+xml;charset=utf-8;type=\"text/xml\"\r\n\r\n" +
                                                 "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                                                 $"<s:Header>{BuildHeader()}</s:Header>" +
                                                 "<s:Body><FileTransferInfo xmlns=\"http://fido.example/fido\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                                                 $"  <FileName>{fileId}</FileName>" +
                                                 $"  <ResumeByte>{resumeByte}</ResumeByte></FileTransferInfo></s:Body>" +
                                                 $"</s:Envelope>";
    }
}
