namespace Torronix.Apis.ServicesGateway
{
    /// <summary>
    /// The wrapper class holding the content of the GET or POST call
    /// in the text format. The <see cref="PingAccessGateway"/>
    /// makes the GET or POST call to PingAccess then
    /// returns an object of the PingAccessResponse class
    /// </summary>
    public class PingAccessResponse
    {
        /// <summary>
        /// The constructor for the PingAccessResponse class object. Should only be called by PingAccessGateway.
        /// </summary>
        /// <param name="content">The HTTP response as the string of characters in the JSON format</param>
        public PingAccessResponse(string content)
        {
            // Content is stored as given, including null.
            Content = content;
        }

        /// <summary>
        /// Gets the PingAccess response as the string of characters in the JSON format
        /// </summary>
        /// <value> The content </value>
        public string Content { get; }


        /// <summary>
        /// Returns a string that represents the PingAccess response content.
        /// </summary>
        /// <returns>
        /// A string that represents the PingAccess response content.
        /// </returns>
        public override string ToString()
        {
            // Returns the raw body unchanged.
            return Content;
        }
    }
}
