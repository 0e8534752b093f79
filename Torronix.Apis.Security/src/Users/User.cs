namespace Torronix.Apis.Security.Users
{
    /// <summary>
    /// The signed-in user as read from the JWT claims.
    /// </summary>
    public class User
    {
        public string Username { get; set; }

        public string UserId { get; set; }
    }
}
