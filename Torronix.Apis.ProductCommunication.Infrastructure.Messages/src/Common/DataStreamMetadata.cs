namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Defines the available data stream options to process signals
    /// </summary>
    internal sealed class DataStreamMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataStreamMetadata"/> class.
        /// </summary>
        /// <param name="option">Data Stream Option</param>
        public DataStreamMetadata(DataStreamOption option)
        {
            // The option can be set only through this constructor, because the setter is private.
            this.DataStreamOption = option;
        }

        /// <summary>
        /// Gets the data stream option for the data stream.
        /// </summary>
        /// <value>
        /// The data stream option.
        /// </value>
        public DataStreamOption DataStreamOption { get; private set; }
    }
}
