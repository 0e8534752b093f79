namespace Torronix.ApciPlus.DoIP
{
    using System.Linq;
    using Torronix.ApciPlus.Communication;

    /// <summary>
    /// Implements an object of the <see cref="IProtocol"/> interface to access the 
    /// DoIP protocol.
    /// </summary>
    /// <remarks>
    /// This class is implemented as a Singleton.
    /// </remarks>
    public class Iso13400NetworkLayer : IProtocol
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static readonly Iso13400NetworkLayer Instance = new Iso13400NetworkLayer();
        
        /// <summary>
        /// Prevents a default instance of the Iso13400NetworkLayer class from being created.
        /// </summary>
        private Iso13400NetworkLayer()
        {
        }

        /// <summary>
        /// Gets the only instance of the Iso13400NetworkLayer class.
        /// </summary>
        public static Iso13400NetworkLayer Protocol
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
                // Name also serves as the ToString output, so it appears wherever the protocol is
                // displayed.
                return "ISO 13400";
            }
        }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        public string Description
        {
            get
            {
                // Description holds the short acronym, while Name holds the standard number.
                return "DoIP";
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
