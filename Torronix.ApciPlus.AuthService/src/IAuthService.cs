/*
 * Synchronous contract that takes an AuthReqMsg1 request and returns its AuthRespMsg.
 */
namespace Torronix.ApciPlus.AuthService
{
    public interface IAuthService
    {
        AuthRespMsg Request(AuthReqMsg1 req);
    }
}
