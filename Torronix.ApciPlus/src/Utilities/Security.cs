/*
 * Stores the certificate received in the TLS validation callback. A certificate from an
 * authentication reply is then checked against it by X509 equality and by the SHA-256 hash of its
 * raw bytes.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using Torronix.ApciPlus.AuthService;
using System.Net.Security;

namespace Torronix.ApciPlus.Utilities
{

  public class Security
  {
    private static X509Certificate2 _dongleTlsCertificate;

    public static bool UserCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      _dongleTlsCertificate = new X509Certificate2(certificate);
      return true;
    }

    public static bool CheckCertificate(AuthReqMsg1 retMessage)
    {
      var cert = new X509Certificate2(retMessage.vocom_pemcert);
      // Before any handshake the stored certificate is null, so Equals returns false and the hash
      // comparison never runs.
      return cert.Equals(_dongleTlsCertificate) &&
        GetCertHash256(cert).SequenceEqual(GetCertHash256(_dongleTlsCertificate));
    }

    private static byte[] GetCertHash256(X509Certificate2 cert)
    {
      using (HashAlgorithm algorithm = SHA256.Create())
        return algorithm.ComputeHash(cert.RawData);
    }
  }
}
