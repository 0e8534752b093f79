// Stands in for the maker's dongle authentication service (map/vocom/api): checks a Vocom dongle's signed authentication request and answers with its own signed response.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.Gateway
{
    /// <summary>
    /// The request (AuthReqMsg1) and the answer (AuthRespMsg) travel as base64 in {"data": …}, all
    /// integers big-endian. The dongle signs nonce(4) | firmware version | serial number with the
    /// key of its certificate (sign_algorithm 1: RSA PKCS#1 v1.5 SHA-256; 2: ECDSA SHA-256, DER);
    /// the certificate (PEM or DER) must name the serial number as its subject CN. The service
    /// signs nonce(4) | status(1) | dt(4) | current_time(8) with ECDSA P-256 SHA-256 (DER) under the
    /// certificate it sends as auth_cert (PEM), made at start.
    /// </summary>
    public static class DongleAuthApi
    {
        private const byte AuthReq1 = 1;
        private const byte AuthResp = 3;
        private const ushort EcdsaSha256 = 2;

        /// <summary>Seconds for which the dongle may keep the authentication (the response's dt).</summary>
        private const uint ValidSeconds = 8 * 3600;

        public static void Map(IEndpointRouteBuilder gateway)
        {
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=Dongle authentication service", key, HashAlgorithmName.SHA256);
            var certificatePem = Encoding.ASCII.GetBytes(request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)).ExportCertificatePem());

            gateway.MapPost("/vocom/api", async (HttpRequest http) =>
            {
                byte[] message;
                try
                {
                    message = Convert.FromBase64String((string)JsonNode.Parse(await new StreamReader(http.Body).ReadToEndAsync())?["data"] ?? string.Empty);
                }
                catch (Exception e) when (e is FormatException || e is System.Text.Json.JsonException)
                {
                    return JsonText.Result(new JsonObject { ["message"] = "data must be the base64 of an authentication request." }, StatusCodes.Status400BadRequest);
                }

                var (version, nonce, status) = Check(message);
                var time = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var dt = status == 0 ? ValidSeconds : 0;
                var signed = new byte[17];
                BinaryPrimitives.WriteUInt32BigEndian(signed, nonce);
                signed[4] = status;
                BinaryPrimitives.WriteUInt32BigEndian(signed.AsSpan(5), dt);
                BinaryPrimitives.WriteUInt64BigEndian(signed.AsSpan(9), time);
                var signature = key.SignData(signed, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);

                var answer = new List<byte> { version, AuthResp, 0, 0 };
                answer.AddRange(BigEndian(EcdsaSha256, 2));
                answer.AddRange(BigEndian((ulong)signature.Length, 2));
                answer.AddRange(signature);
                answer.AddRange(BigEndian(nonce, 4));
                answer.AddRange(BigEndian((ulong)certificatePem.Length, 2));
                answer.AddRange(certificatePem);
                answer.AddRange(BigEndian(0, 2));
                answer.Add(status);
                answer.AddRange(BigEndian(dt, 4));
                answer.AddRange(BigEndian(time, 8));
                answer[2] = (byte)(answer.Count >> 8);
                answer[3] = (byte)answer.Count;
                return JsonText.Result(new JsonObject { ["data"] = Convert.ToBase64String(answer.ToArray()) });
            });
        }

        /// <summary>The request's version and nonce, and status 0 when it is well formed and signed by the dongle its certificate names; 1 otherwise.</summary>
        private static (byte Version, uint Nonce, byte Status) Check(byte[] message)
        {
            try
            {
                var at = 6;
                byte[] Field(int length)
                {
                    var field = message.AsSpan(at, length).ToArray();
                    at += length;
                    return field;
                }

                ushort Short() => BinaryPrimitives.ReadUInt16BigEndian(Field(2));
                var algorithm = BinaryPrimitives.ReadUInt16BigEndian(message.AsSpan(4));
                var signature = Field(Short());
                var nonceBytes = Field(4);
                var nonce = BinaryPrimitives.ReadUInt32BigEndian(nonceBytes);
                var certificateBytes = Field(Short());
                var firmware = Field(Short());
                var serial = Field(Short());
                if (message[1] != AuthReq1 || BinaryPrimitives.ReadUInt16BigEndian(message.AsSpan(2)) != message.Length || at != message.Length)
                {
                    return (message[0], nonce, 1);
                }

                var text = Encoding.ASCII.GetString(certificateBytes);
                using var certificate = text.Contains("-----BEGIN CERTIFICATE-----") ? X509Certificate2.CreateFromPem(text) : X509CertificateLoader.LoadCertificate(certificateBytes);
                var signedData = nonceBytes.Concat(firmware).Concat(serial).ToArray();
                var valid = algorithm switch
                {
                    1 => certificate.GetRSAPublicKey()?.VerifyData(signedData, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) == true,
                    EcdsaSha256 => certificate.GetECDsaPublicKey()?.VerifyData(signedData, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence) == true,
                    _ => false
                };
                var named = certificate.GetNameInfo(X509NameType.SimpleName, false) == Encoding.ASCII.GetString(serial);
                var current = DateTime.Now >= certificate.NotBefore && DateTime.Now <= certificate.NotAfter;
                return (message[0], nonce, (byte)(valid && named && current ? 0 : 1));
            }
            catch (Exception e) when (e is ArgumentException || e is CryptographicException || e is IndexOutOfRangeException)
            {
                return (message.Length > 0 ? message[0] : (byte)0, 0, 1);
            }
        }

        private static IEnumerable<byte> BigEndian(ulong value, int size)
        {
            return Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i))));
        }
    }
}
