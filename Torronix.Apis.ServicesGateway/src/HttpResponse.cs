namespace Torronix.Apis.ServicesGateway
{
    /// <summary>
    /// The wrapper class holding the HTTP response 
    /// in the text format    
    /// </summary>
    public class HttpResponse
    {
        /// <summary>
        /// The constructor for the HttpResponse class object. 
        /// </summary>
        /// <param name="content">The HTTP response as the string of characters</param>
        public HttpResponse(string content)
        {
            // Content is stored as given, including null.
            Content = content;
        }

        /// <summary>
        /// Gets the HTTP response as the string of characters in the JSON format
        /// </summary>
        /// <value> The content </value>
        public string Content { get; }

        /// <summary>
        /// Returns a string that represents the current HTTP response.
        /// </summary>
        /// <returns>
        /// A string that represents the current HTTP response.
        /// </returns>
        public override string ToString()
        {
            // Returns the raw body, so printing the response prints its text.
            return Content;
        }
    }
}
