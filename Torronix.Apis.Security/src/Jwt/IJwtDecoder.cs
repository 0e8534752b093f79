using Torronix.Apis.Security.Users;
namespace Torronix.Apis.Security.Jwt
{
    public interface IJwtDecoder
    {
        /// <summary>
        /// Decodes payload section of a given jwt and return User info. 
        /// </summary>
        /// <param name="jwt"></param>
        /// <returns></returns>
        User GetUserInfo(string jwt);
        /// <summary>
        /// Decodes payload section of a given jwt and return JTI. 
        /// </summary>
        /// <param name="jwt"></param>
        /// <returns></returns>
        string GetJti(string jwt);
        /// <summary>
        /// Decodes payload section of a given jwt and return kid. 
        /// </summary>
        /// <param name="jwt"></param>
        /// <returns></returns>
        string GetKid(string jwt);
        /// <summary>
        /// Decodes payload section of a given jwt and return expiry time. 
        /// </summary>
        /// <param name="jwt"></param>
        /// <returns></returns>
        long GetExpiryTime(string jwt);
    }
}
