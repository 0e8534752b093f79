namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    /// <summary>
    /// Authentication method used for connecting to the communication interface
    /// </summary>
    public enum AuthenticationMethod
    {
        /// <summary>
        /// No authentication method chose, commonly used for only PC or COM Port, or IP Address communication with the device
        /// </summary>
        None,


        /// <summary>
        /// SslAuthentication with certificate for TLS/SSL connection.
        /// </summary>
        Ssl,


        /// <summary>
        /// Basic username and password for authentication.
        /// </summary>
        Basic,

        /// <summary>
        /// Username and password with seed for authenicationt.
        /// </summary>
        SeedAndKey
    }
}
