/*
 * ISO 15765-2 network layer on an RP1210 connection. The frame handler carries single CAN frames
 * on the connection's RP1210 client, and the frame server on top of it segments and reassembles
 * the messages, with flow control, in software.
 */
using System;
using Torronix.ApciPlus.Communication.Iso15765;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.Common;
using Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.Rp1210;
using Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer
{
    internal class NetworkLayerHandler : ICommunicationServices, IFlowControlServices, IGenericFlowControl, IReadErrorable, IBussOffHandler, IMonitorable, IDisposable
    {
        internal static readonly DoubleLog log = new DoubleLog(typeof(NetworkLayerHandler));

        /// <summary>
        /// Longest message a first frame can announce.
        /// </summary>
        private const int MaxLength = 4095;

        private readonly FrameServer frameServer;

        public NetworkLayerHandler(DatalinkLayerHandler frameHandler, IIso15765Settings settings)
        {
            this.FrameHandler = frameHandler;
            this.frameServer = new FrameServer(frameHandler, settings);
            this.Change(settings.NetworkLayerSettings.BlockSize, settings.NetworkLayerSettings.SeparationTimeMin);
        }

        /// <summary>
        /// The data link the frames go through.
        /// </summary>
        public DatalinkLayerHandler FrameHandler { get; private set; }

        public bool IsConnected
        {
            get { return this.frameServer.IsConnected; }
        }

        public IUSData USData
        {
            get { return this.frameServer; }
        }

        public IUSDataFF USDataFF
        {
            get { return this.frameServer.m_firstFrameServer; }
        }

        public int MaxMessageLength
        {
            get { return MaxLength; }
        }

        public IAdvancedFlowControl AdvancedFlowControl
        {
            get { return this.frameServer.AdvancedFlowControl; }
        }

        public IFlowControl FlowControl
        {
            get { return this.frameServer.FlowControl; }
        }

        /// <summary>
        /// Block size and minimum separation time asked of senders in the flow control of new
        /// receptions.
        /// </summary>
        public void Change(byte blockSize, byte separationTimeMin)
        {
            this.frameServer.m_parameterServer.Change(blockSize, separationTimeMin);
        }

        /// <summary>
        /// Time measurements of the frame server.
        /// </summary>
        public ITimeMonitor Monitor
        {
            get { return this.frameServer.m_monitor; }
        }

        public Exception GetReadError(uint timeIntervalMs)
        {
            return this.frameServer.GetReadError(timeIntervalMs);
        }

        public bool ReconnectIfBusOff()
        {
            return this.FrameHandler.ReconnectIfBusOff();
        }

        public void Dispose()
        {
            this.frameServer.Dispose();
        }
    }
}
