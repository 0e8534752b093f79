/*
 * Fetches information about the current user asynchronously as a User object.
 */
using System.Threading.Tasks;
using Torronix.Apis.Security.Users;

namespace Torronix.Apis.Security
{
    public interface IUserService
    {
        Task<User> GetUserInformation();
    }
}
