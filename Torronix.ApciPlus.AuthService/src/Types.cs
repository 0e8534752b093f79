/*
 * Enumerations for message type codes and signature algorithms; members are numbered consecutively
 * from zero.
 */
namespace Torronix.ApciPlus.AuthService
{
    public enum MessageType
    {
        Init = 0,
        AuthReq1,
        AuthReq2,
        AuthResp
    }

    public enum SignatureAlgorithms
    {
        None = 0,
        RsaSha256,

        EcdsaSha256
    }
}
