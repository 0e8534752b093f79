/*
 * Builds the SOAP envelope that asks for the download details of several files. It carries the
 * shared Fido header and one arr:string element per file id inside FileNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Fido
{

    // ReSharper disable once ClassNeverInstantiated.Global
    internal class InformationServiceRequest : FidoRequest
    {
        public InformationServiceRequest(List<string> fileIds)
        {
            this.fileIds = fileIds ?? throw new ArgumentNullException(nameof(fileIds));
        }

        // ReSharper disable once InconsistentNaming
        private readonly List<string> fileIds;

        public override string ToString() => $"<soapenv:Envelope " +
               "xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
               "xmlns:fido=\"http://fido.example/fido\" " +
               "xmlns:arr=\"http://schemas.microsoft.com/2003/10/Serialization/Arrays\">" +
               $"<soapenv:Header>{BuildHeader()}</soapenv:Header>" +
               "<soapenv:Body><fido:GetDownloadDetailsRequest>" +
               $"<fido:FileNames>{string.Join("", fileIds.Select(s => $"<arr:string>{s}</arr:string>"))}</fido:FileNames>" +
               "</fido:GetDownloadDetailsRequest> " +
               "</soapenv:Body> " +
               "</soapenv:Envelope>";
    }
}
