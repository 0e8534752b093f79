namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties
{
	/// <summary>
	/// Provides node fetching metadata to avoid unwanted continuous reading of same information.
	/// This class is linked to the NodeProperties enum which should include the mask bits for each property to be read.
	/// If this is empty the maximum number of information will be fetched when reading nodes.
	/// </summary>
	internal sealed class NodePropertyMetadata
	{
	    /// <summary>
		/// Initializes a new instance of the <see cref="NodePropertyMetadata"/> class.
		/// </summary>
		/// <param name="properties">Information to be fetched when reading nodes.</param>
		public NodePropertyMetadata(NodeProperties properties)
        {
			// The value is a flag mask that selects which node information to read.
			this.Properties = properties;
		}

        /// <summary>
        /// Gets information to be fetched when reading nodes.
        /// </summary>
        public NodeProperties Properties { get; }
	}
}
