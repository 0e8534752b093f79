namespace Torronix.ApciPlus.DoIP
{
    using Torronix.ApciPlus.Communication;

    /// <summary>
    /// Implements an object of the <see cref="IProtocol"/> interface to access the 
    /// DoIP protocol.
    /// </summary>
    internal abstract class Iso13400Udp : IProtocol
    {
        /// <summary>
        /// Gets the short name of the protocol.
        /// </summary>
        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        public abstract string Description
        {
            get;
        }
    }
}
