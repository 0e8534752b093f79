namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Implements an object of the <see cref="IProtocol"/> interface to access the 
    /// Input/output lines protocol.
    /// </summary>
    /// <remarks>
    /// This class is implemented as a Singleton.
    /// </remarks>
    public class Io : IProtocol
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static readonly Io Instance = new Io();

        /// <summary>
        /// Prevents a default instance of the Io class from being created.
        /// </summary>
        private Io()
        {
        }

        /// <summary>
        /// Gets the only instance of the Io class.
        /// </summary>
        public static Io Protocol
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
                return "IO";
            }
        }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        public string Description
        {
            get
            {
                return "Input/output lines";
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
