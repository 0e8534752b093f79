// Stands in for the guided-diagnostics proxy (gd-proxy-api/v1/…): the fault report as a PDF (pdfdownload).
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class GdProxyApi
    {
        /// <summary>
        /// POST pdfdownload?filename=…: a one-page PDF report that names the file and holds the posted vehicle data.
        /// </summary>
        public static void Map(IEndpointRouteBuilder site)
        {
            site.MapPost("/gd-proxy-api/v1/pdfdownload", async ([FromQuery(Name = "filename")] string fileName, HttpRequest request) =>
            {
                var body = await new StreamReader(request.Body).ReadToEndAsync();
                return Results.File(Pdf("Guided diagnostics report", fileName ?? string.Empty, body), "application/pdf", (fileName ?? "report") + ".pdf");
            });
        }

        /// <summary>A PDF of one A4 page with the given lines in Helvetica.</summary>
        private static byte[] Pdf(params string[] lines)
        {
            var text = new StringBuilder("BT /F1 12 Tf 50 800 Td 16 TL");
            foreach (var line in lines)
            {
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            }

            text.Append(" ET");
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }

            var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }

            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
