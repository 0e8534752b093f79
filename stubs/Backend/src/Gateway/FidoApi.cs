// Stands in for the maker's Fido file server (Fido.Server/…InformationService.svc and …DownloadService.svc): details and MTOM downloads of the software files in Data/software.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.Gateway
{
    /// <summary>
    /// A file id is a software part number of software.json. Every request's header must carry
    /// AuthenticationKey = base64(SHA-256(TimeStamp + Caller)).
    /// </summary>
    public static class FidoApi
    {
        public static void Map(IEndpointRouteBuilder site, GatewayData data)
        {
            site.MapPost("/Fido.Server/TorronixIt.Fido.Server.InformationService.svc", async (HttpRequest request) =>
            {
                var soap = await new StreamReader(request.Body).ReadToEndAsync();
                if (!Authentic(soap))
                {
                    return Fault("The authentication key does not match caller and time stamp.");
                }

                var details = new StringBuilder();
                foreach (Match name in Regex.Matches(soap, "<arr:string>([^<]*)</arr:string>"))
                {
                    var file = File(data, name.Groups[1].Value);
                    if (file == null)
                    {
                        return Fault($"File {name.Groups[1].Value} does not exist.");
                    }

                    details.Append($"<DownloadDetailsType><FileName>{name.Groups[1].Value}</FileName><FileSize>{file.Length}</FileSize>" +
                                   $"<Checksum>{(int)GatewayData.Crc32(file)}</Checksum></DownloadDetailsType>");
                }

                return Results.Text("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                                    $"<GetDownloadDetailsResponse xmlns=\"http://fido.example/fido\"><DownloadDetails>{details}</DownloadDetails></GetDownloadDetailsResponse>" +
                                    "</s:Body></s:Envelope>", "text/xml; charset=utf-8");
            });

            // The file from ResumeByte on, as the binary part of a multipart/related (MTOM) answer.
            site.MapPost("/Fido.Server/TorronixIt.Fido.Server.DownloadService.svc", async (HttpRequest request, HttpResponse response) =>
            {
                var soap = await new StreamReader(request.Body).ReadToEndAsync();
                var fileName = Regex.Match(soap, "<FileName>([^<]*)</FileName>").Groups[1].Value;
                var resume = Regex.Match(soap, "<ResumeByte>(\\d+)</ResumeByte>");
                var file = File(data, fileName);
                if (!Authentic(soap) || file == null || !resume.Success || int.Parse(resume.Groups[1].Value) > file.Length)
                {
                    await Fault(file == null ? $"File {fileName} does not exist." : "The request is not authentic or asks past the end of the file.").ExecuteAsync(request.HttpContext);
                    return;
                }

                // A software entry with interrupted_transfers ends that many first transfers half-way.
                var software = data.FindSoftware(fileName);
                var transfer = data.Transfers.AddOrUpdate(fileName, 1, (_, n) => n + 1);
                var interrupted = transfer <= ((int?)software["interrupted_transfers"] ?? 0);
                var from = int.Parse(resume.Groups[1].Value);
                var length = interrupted ? (file.Length - from) / 2 : file.Length - from;

                var boundary = "uuid:" + Guid.NewGuid();
                response.ContentType = $"multipart/related; type=\"application/xop+xml\"; boundary=\"{boundary}\"; start=\"<http://tempuri.org/0>\"; start-info=\"text/xml\"";
                await response.Body.WriteAsync(Encoding.UTF8.GetBytes(
                    $"--{boundary}\r\nContent-ID: <http://tempuri.org/0>\r\nContent-Transfer-Encoding: 8bit\r\nContent-Type: application/xop+xml;charset=utf-8;type=\"text/xml\"\r\n\r\n" +
                    "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><RemoteFileInfo xmlns=\"http://fido.example/fido\">" +
                    $"<FileByteStream><xop:Include href=\"cid:{fileName}\" xmlns:xop=\"http://www.w3.org/2004/08/xop/include\"/></FileByteStream></RemoteFileInfo></s:Body></s:Envelope>\r\n" +
                    $"--{boundary}\r\nContent-ID: <{fileName}>\r\nContent-Transfer-Encoding: binary\r\nContent-Type: application/octet-stream\r\n\r\n"));
                await response.Body.WriteAsync(file.AsMemory(from, length));
                if (!interrupted)
                {
                    await response.Body.WriteAsync(Encoding.UTF8.GetBytes($"\r\n--{boundary}--\r\n"));
                }
            });
        }

        private static byte[] File(GatewayData data, string fileId)
        {
            var software = data.FindSoftware(fileId);
            var path = software == null ? null : Path.Combine(data.SoftwareFolder, (string)software["file"]);
            return path != null && System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
        }

        private static bool Authentic(string soap)
        {
            string caller = Regex.Match(soap, "<Caller>([^<]*)</Caller>").Groups[1].Value, timestamp = Regex.Match(soap, "<TimeStamp>([^<]*)</TimeStamp>").Groups[1].Value;
            var key = Regex.Match(soap, "<AuthenticationKey>([^<]*)</AuthenticationKey>").Groups[1].Value;
            return caller.Length > 0 && key == Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(timestamp + caller)));
        }

        private static IResult Fault(string message)
        {
            return Results.Text("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault>" +
                                $"<faultcode>s:Client</faultcode><faultstring>{System.Security.SecurityElement.Escape(message)}</faultstring>" +
                                "</s:Fault></s:Body></s:Envelope>", "text/xml; charset=utf-8", statusCode: StatusCodes.Status500InternalServerError);
        }
    }
}
