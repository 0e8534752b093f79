using System.Threading.Tasks;

namespace Torronix.Apis.Security.Jwt
{
    public interface IJwtValidator
    {
        /// <summary>
        /// Validates JWT
        /// </summary>
        /// <param name="jwt">JWT to be validated</param>
        /// <exception cref="Torronix.Apis.Security.Exceptions.InvalidJwtTokenException"> If JWT is Invalid</exception>
        /// <returns></returns>
        Task Validate(string jwt);
    }
}
