using System.Threading.Tasks;

namespace Torronix.Apis.Security.Jwt
{
    /// <summary>
    /// Read and write access to the stored access token and refresh token, which are kept
    /// separately.
    /// </summary>
    public interface IJwtStorage : IJwtStorageReader
    {
        /// <summary>
        ///     Stores the Access Token.
        /// </summary>
        /// <param name="jwt">Token to be stored</param>
        /// <returns></returns>
        Task StoreToken(string jwt);

        /// <summary>
        ///     Removes an Access Token if present in the storage. Fails silently if not found.
        /// </summary>
        /// <returns></returns>
        Task RemoveStoredToken();

        /// <summary>
        /// Store the refresh token
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        Task StoreRefreshToken(string refreshToken);

        /// <summary>
        /// Remove the stored refresh token
        /// </summary>
        /// <returns></returns>
        Task RemoveStoredRefreshToken();
        /// <summary>
        /// Returns the stored refresh token
        /// </summary>
        /// <returns></returns>
        Task<string> GetStoredRefreshToken();
    }
}
