namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Implements an object of the <see cref="IProtocol"/> interface to access the 
    /// Diagnostics on CAN protocol.
    /// </summary>
    /// <remarks>
    /// This class is implemented as a Singleton.
    /// </remarks>
    public class Iso15765NetworkLayer : IProtocol
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static readonly Iso15765NetworkLayer Instance = new Iso15765NetworkLayer();

        /// <summary>
        /// Prevents a default instance of the Iso15765NetworkLayer class from being created.
        /// </summary>
        private Iso15765NetworkLayer()
        {
        }

        /// <summary>
        /// Gets the only instance of the Iso15765NetworkLayer class.
        /// </summary>
        public static Iso15765NetworkLayer Protocol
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
                return "ISO 15765";
            }
        }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        public string Description
        {
            get
            {
                return "Diagnostics on CAN";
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
