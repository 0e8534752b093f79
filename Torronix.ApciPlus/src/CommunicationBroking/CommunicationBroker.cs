using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.CommunicationBroking
{
    /// <summary>
    /// This 'singleton' class is a singleton class and thus its methods are 'static'. 
    /// The singleton is an interface to communicate with external bus
    /// using different stacks (J1939, ISO11783 or other).
    /// </summary>
    /// 
    public static class CommunicationBroker
    {
        /// <summary> Create a method pointer daring the static initiation interface.</summary>
        /// <returns> An instance of the J1939CommunicationBrokerSingleton.</returns>
        public delegate ICommunicationBroker CommunicationBrokerCreate();

        /// <summary> The CommunicationBroker is our singleton, originally created according to J1028-2005.</summary>
        internal static object syncObject = new object();
        /// <summary>
        /// Created lazily by Instance and cleared by Dispose or Close. All access goes through
        /// syncObject.
        /// </summary>
        private static ICommunicationBroker instance = null;

        #region Instance
        /// <summary>
        /// Static communication broker instance.
        /// </summary>
        public static ICommunicationBroker Instance
        {
            get
            {
                // The lock makes sure only one instance is created until it is cleared again.
                // CreateInstance makes it; unless it is replaced, that is the library's own broker.
                lock (syncObject)
                {
                    if (instance == null)
                    {
                        instance = CreateInstance();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Drops the reference without disposing it. Close disposes it first. Either way the next
        /// Instance access creates a new one.
        /// </summary>
        public static void Dispose()
        {
            lock (syncObject)
            {
                instance = null;
            }
        }

        public static void Close()
        {
            lock (syncObject)
            {
                if (instance != null)
                {
                    instance.Dispose();
                    instance = null;
                }
            }
        }

        /// <summary>
        /// Property holding static function pointnig to method to call for creation of CommunicationBroker instance.
        /// </summary>
        public static CommunicationBrokerCreate CreateInstance { get; internal set; } = () => new InternalCommunicationBroker();

        #endregion // Instance


    }
}
