namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Implements an object of the <see cref="IProtocol"/> interface to access the 
    /// J1939 protocol.
    /// </summary>
    /// <remarks>
    /// This class is implemented as a Singleton.
    /// </remarks>
    public class SaeJ1939 : IProtocol
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static readonly SaeJ1939 Instance = new SaeJ1939();

        /// <summary>
        /// Prevents a default instance of the SaeJ1939 class from being created.
        /// </summary>
        private SaeJ1939()
        {
        }

        /// <summary>
        /// Gets the only instance of the SaeJ1939 class.
        /// </summary>
        public static SaeJ1939 Protocol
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
                return "SAE J1939";
            }
        }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        public string Description
        {
            get
            {
                return "J1939";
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
