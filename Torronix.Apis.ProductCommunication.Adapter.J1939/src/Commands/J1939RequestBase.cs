/*
 * Shared base for J1939 requests that checks and holds the log, connection, engine and acknowledge
 * cache, and on construction sets the engine's block timeout to 100 and its echo mode to 0.
 */
using System;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Engine;
using Torronix.ApciPlus.Communication;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Commands
{
    internal abstract class J1939RequestBase
    {
        protected ILog Log { get; }
        protected IJ1939Engine J1939Engine { get; }
        protected IJ1939AcknowledgeCache AcknowledgeCache { get; }

        /// <summary>
        /// Public and settable, so derived requests cannot assume it stays non-null despite the
        /// constructor check.
        /// </summary>
        public IConnection Connection { get; set; }

        public J1939RequestBase(ILog log, IConnection connection, IJ1939Engine j1939Engine, IJ1939AcknowledgeCache acknowledgeCache)
        {
            log.Trace();
            Log = log ?? throw new ArgumentNullException(nameof(log));
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            J1939Engine = j1939Engine ?? throw new ArgumentNullException(nameof(j1939Engine));
            AcknowledgeCache = acknowledgeCache ?? throw new ArgumentNullException(nameof(acknowledgeCache));

            // These settings are applied again every time a request is constructed on the same
            // engine.
            J1939Engine.SetBlockTimeout(100);
            J1939Engine.SetEchoMode(0);
            log.Trace("Leaving");
        }
    }
}
