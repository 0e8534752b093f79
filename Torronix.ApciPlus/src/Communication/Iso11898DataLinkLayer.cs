namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Implements an object of the <see cref="IProtocol"/> interface to access the 
    /// CAN protocol.
    /// </summary>
    /// <remarks>
    /// This class is implemented as a Singleton.
    /// </remarks>
    public class Iso11898DataLinkLayer : IProtocol
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static readonly Iso11898DataLinkLayer Instance = new Iso11898DataLinkLayer();

        /// <summary>
        /// Prevents a default instance of the Iso11898DataLinkLayer class from being created.
        /// </summary>
        private Iso11898DataLinkLayer()
        {
        }

        /// <summary>
        /// Gets the only instance of the Iso11898DataLinkLayer class.
        /// </summary>
        public static Iso11898DataLinkLayer Protocol
        {
            get
            {
                return Instance;
            }
        }

        /// <summary>
        /// Gets the short name of the protocol.
        /// </summary>
        public string Name
        {
            get
            {
                return "ISO 11898";
            }
        }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        public string Description
        {
            get
            {
                return "CAN";
            }
        }

        /// <summary>
        /// Gets this object represented as string.
        /// </summary>
        /// <returns>The <see cref="Name"/> of this object.</returns>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
