namespace Torronix.Apis.ServicesGateway
{
    /// <summary>
    /// The wrapper class holding the request destination
    /// and the content in the text format. The <see cref="PingAccessGateway"/>
    /// sends an HTTP request to PingAccess based on the <see cref="RelativePath" />
    /// with or without the <see cref="Content"/>
    /// </summary>
    public class PingAccessRequest
    {
        /// <summary>
        /// Gets the content of the HTTP request in the JSON format
        /// </summary>
        /// <value> The content </value>
        public string Content { get; }

        /// <summary>
        /// Gets the destination of the HTTP request
        /// </summary>
        /// <value> The relative path </value>
        public string RelativePath { get; }

        /// <summary>
        /// The constructor for the PingAccessRequest class object. Should only be called by PingAccessGateway consumers.
        /// </summary>
        /// <param name="relativePath">The destination of the HTTP request</param>
        /// <param name="content">The content of the HTTP request in the JSON format</param>
        public PingAccessRequest(string relativePath, string content)
        {
            // Neither value is checked; null content would reach StringContent on a POST.
            RelativePath = relativePath;
            Content = content;
        }

        /// <summary>
        /// Returns a string that represents the current PingAccess request.
        /// </summary>
        /// <returns>
        /// A string that represents the current PingAccess request.
        /// </returns>
        public override string ToString()
        {
            // Includes the full body, so logging the request logs its content.
            return $"[Relative path = '{RelativePath}', Content = '{Content}']";
        }
    }
}
