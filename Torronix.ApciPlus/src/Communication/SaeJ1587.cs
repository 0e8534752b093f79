namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Implements an object of the <see cref="IProtocol"/> interface to access the 
    /// J1587/J1708 protocol.
    /// </summary>
    /// <remarks>
    /// This class is implemented as a Singleton.
    /// </remarks>
    public class SaeJ1587 : IProtocol
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static readonly SaeJ1587 Instance = new SaeJ1587();

        /// <summary>
        /// Prevents a default instance of the SaeJ1587 class from being created.
        /// </summary>
        private SaeJ1587()
        {
        }

        /// <summary>
        /// Gets the only instance of the SaeJ1587 class.
        /// </summary>
        public static SaeJ1587 Protocol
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
                return "SAE J1587";
            }
        }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        public string Description
        {
            get
            {
                return "J1587/J1708";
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
