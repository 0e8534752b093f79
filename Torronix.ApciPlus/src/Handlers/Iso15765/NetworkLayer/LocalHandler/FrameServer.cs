/*
 * Carries diagnostic messages over a CAN data link. Request and RequestConfirm wrap each outgoing
 * message in a Transmission held in a keyed queue. A dedicated transmit thread steps those
 * transmissions through a scheduler, queues the frames they return and sends each frame once its
 * timing allows. Incoming frames arrive through the data link indication callback, which routes
 * flow control frames to the matching Transmission and builds Reception objects for the rest. The
 * receive queue also serves as the lock for frame reception, reception timeouts and every actual
 * send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{    
    internal class FrameServer : IDisposable, IUSData
    {
        /// <summary>
        /// Traffic log that records every send request, confirmation, first frame arrival and
        /// completed reception; its name comes from CreateLog.
        /// </summary>
        private readonly DoubleLog trafficLog;

        /// <summary>
        /// Network layer part of the settings passed in; only its AddressConverter is used here,
        /// for building and parsing frames.
        /// </summary>
        private readonly Communication.Iso15765.NetworkLayer.IIso15765NetworkLayerSettings settings;
        /// <summary>
        /// Public so it can be switched on from outside; the same instance is handed to the PDU
        /// transmitter before each send, so both record into one set of slots.
        /// </summary>
        public TimeMonitor m_monitor;
        /// <summary>
        /// Backing field for AdaptiveBlockingSends; the constructor sets it to true exactly when
        /// the data link's L_Data implements IBlockingIso11898.
        /// </summary>
        bool adaptiveBlockingSends;
                
        /// <summary>
        /// Receives first frame arrivals from the receive path and raises them to its own
        /// subscribers.
        /// </summary>
        public FirstFrameServer m_firstFrameServer;        
        /// <summary>
        /// Supplies the parameters for each new multi-frame reception, looked up by the swapped
        /// address of the incoming first frame.
        /// </summary>
        public ParameterServer m_parameterServer;

        /// <summary>
        /// Set to null by Dispose, after which members that read it can no longer be used.
        /// </summary>
        private ILogicalLinkControlServices m_dataLinkLayer;

        /// <summary>
        /// Hands out the next ready Transmission from the transmit queue; its ElementAvailable
        /// handle is the second handle the transmit thread waits on.
        /// </summary>
        private Scheduler<Transmission> m_transmitScheduler; // Transmitter schedules 

        /// <summary>
        /// Ongoing receptions keyed by the address of the incoming frames. The queue object is also
        /// the lock that guards all receive-side work and every actual frame send.
        /// </summary>
        private KeyQueue<Reception> m_receiveQueue; // Queue for incoming messages
        private KeyQueue<Transmission> m_transmitQueue; // Queue for requested messages, key on InstanceKey

        /// <summary>
        /// Frames ready to go out, from two producers: flow control and wait frames queued on the
        /// receive path, and frames returned by Transmission.Execute. The transmit thread drains it
        /// before stepping any Transmission.
        /// </summary>
        private SyncQueue<N_PDU> m_pduQueue; // Queue for PDUs to be sent

        private Thread m_transmitThread;
        /// <summary>
        /// Checked once per pass of the transmit loop; cleared by StopTransmitThread.
        /// </summary>
        private bool m_runTransmitThread;
        /// <summary>
        /// How long Dispose waits, in milliseconds, for the transmit thread to finish.
        /// </summary>
        private const int ThreadCloseTimeout = 10000;
		
        /// <summary>
        /// Set first in Dispose so that new Request and RequestConfirm calls throw instead of
        /// queuing work that no thread will process.
        /// </summary>
        private volatile bool m_disposing;

        private PduTransmitter m_pduTransmitter; // PDU transmitter

        private ServerConfiguration m_configuration; // Network layer configuration items
        private ServerTiming m_timing; // Network layer timing items
        private ServerStatistics m_statistics; // Network layer statistics items
        private ServerFlowControl m_flowControl; // Network layer flow control items
                
        /// <summary>
        /// Milliseconds the transmit thread waits for either handle before looping again, which
        /// bounds how long it takes to notice a stop request.
        /// </summary>
        private int WaitTimeout = 100; // Timeout for messages to wait for further progress, 0 = infinite		
		internal ManualResetEvent testWaitAfterSendPDU = new ManualResetEvent(true);

        // Constructor
        public FrameServer(ILogicalLinkControlServices dataLinkLayer, Communication.Iso15765.IIso15765Settings settings)
        {
            // Initialize monitor
            m_monitor = new TimeMonitor(13, 9, "Network layer (15765-2)");
            // Names the measurement slots; the first argument of each later Add call selects one
            // of these slots.
            m_monitor.SetName(0, "NW: SF send");
            m_monitor.SetName(1, "NW: FF send");
            m_monitor.SetName(2, "NW: CF send");
            m_monitor.SetName(3, "NW: FC send");
            m_monitor.SetName(4, "NW: FF done until CF start");
            m_monitor.SetName(5, "NW: CF done until CF start");
            m_monitor.SetName(6, "NW: FF done until FC start");
            m_monitor.SetName(7, "NW: Before Send");
            m_monitor.SetName(8, "NW: After Send");

            // 15765-2 traffic log.
            trafficLog = CreateLog(dataLinkLayer);

            // Store local settings
            this.settings = settings.NetworkLayerSettings;
            
            // Store data link layer
            m_dataLinkLayer = dataLinkLayer;

            // Instantiate Server Item Handlers:
            m_firstFrameServer = new FirstFrameServer(); // First Frame Indication Server
            m_parameterServer = new ParameterServer(this); // First Frame Parameter Server			

            // Instantiate local server items
            m_flowControl = new ServerFlowControl();        // Network layer flow control items
            m_configuration = new ServerConfiguration();    // Network layer configuration items
            m_timing = new ServerTiming();                  // Network layer timing items
            m_statistics = new ServerStatistics();          // Network layer statistics items

            // Create queues
            m_receiveQueue = new KeyQueue<Reception>();
            // The queues and the scheduler must exist before the Indication subscription below,
            // because frames can arrive and use them as soon as the handler is attached.
            m_transmitQueue = new KeyQueue<Transmission>();
            m_transmitScheduler = new Scheduler<Transmission>(m_transmitQueue);
            m_pduQueue = new SyncQueue<N_PDU>();

            // Instantiate PDU transmitter
            m_pduTransmitter = new PduTransmitter(dataLinkLayer);

            // Start receiving L_Data Indications
            m_dataLinkLayer.L_Data.Indication += new L_Data.IndicationDelegate(L_DataIndication);
            this.adaptiveBlockingSends = dataLinkLayer.L_Data is Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.IBlockingIso11898;

            // Start PDU transmitter thread
            StartTransmitThread();
        }

        /// <summary>
        /// Chooses the traffic log name: a fixed name by default or, when the data link is the
        /// Rp1210 handler, the communication logger name derived from its connection.
        /// </summary>
        static DoubleLog CreateLog(ILogicalLinkControlServices dataLinkLayer)
        {
            string file = "15765-2";
            Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.Rp1210.DatalinkLayerHandler rp1210 = dataLinkLayer as Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.Rp1210.DatalinkLayerHandler;
            if (rp1210 != null)
            {
                IConnection connection = rp1210.ConnectionInfo.Connection;
                file = LogOffice.ApplicationLog.GetTea2PlusCommunicationLoggerName(connection);
            }
            return new DoubleLog(file);
        }

        // Get read error
        public Exception GetReadError(uint timeIntervalMs)
        {
            // Returns the data link's read error for the given interval when it implements
            // IReadErrorable, and null otherwise.
            var reader = m_dataLinkLayer as Torronix.ApciPlus.Error.IReadErrorable;
            if (reader != null)
            {
                return reader.GetReadError(timeIntervalMs);
            }
            return null;
        }

        // Dispose
        public void Dispose()
        {
            // Teardown order matters: refuse new requests, stop the transmit thread so no more
            // frames go out or complete, release blocked RequestConfirm callers, then detach from
            // the data link.
            m_disposing = true;

            // Stop PDU transmitter
            StopTransmitThread();

            // Wake request waiting threads
            foreach (Transmission transmission in m_transmitQueue.Queue) 
            {
                // Only RequestConfirm callers have an event; each returns whatever Result its
                // Transmission holds at that moment.
                if (transmission.WakeThreadEvent != null)
                {
                    // Wake the thread.
                    transmission.WakeThreadEvent.Set();
                }
            }


            // Removing a new delegate for the same method and target detaches the one added in the
            // constructor.
            if (m_dataLinkLayer.L_Data != null)
            {
                // Stop receiving
                m_dataLinkLayer.L_Data.Indication -= new L_Data.IndicationDelegate(L_DataIndication);
            }
            m_dataLinkLayer = null;

            if (m_firstFrameServer != null)
            {
                m_firstFrameServer.Dispose(); // First Frame Indication Server
                m_firstFrameServer = null;
            }

            if (m_parameterServer != null)
            {
                m_parameterServer.Dispose(); // First Frame Parameter Server				
                m_parameterServer = null;
            }
        }

        public bool AdaptiveBlockingSends
        {
            get
            {
                return this.adaptiveBlockingSends;
            }
            set
            {
                // Enabling is refused with a logged ArgumentException unless the data link
                // supports the blocking API; disabling is always accepted.
                if (value && !(this.m_dataLinkLayer.L_Data is Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.IBlockingIso11898))
                {
                    throw NetworkLayerHandler.log.Both.Error(new ArgumentException("Blocking API not supported by datalink layer handler.", "value"));
                }
                this.adaptiveBlockingSends = value;
            }
        }

        #region USData Interface for sending and receiving messages

        public event USData.IndicationDelegate Indication;
        
        public event USData.ConfirmDelegate Confirm;

        /// <summary>
        /// Queues a message and returns at once; the outcome is reported later through the Confirm
        /// event, raised on the transmit thread.
        /// </summary>
        public void Request(MessageType messageType, AI n_ai, byte[] messageData, uint length)
        {
            if (m_disposing)
                throw new Exception("Cannot execute Request. Disposing resources.");

            using (NetworkLayerHandler.log.Private.Method("Request"))
            {
                this.trafficLog.Both.Traffic(new Iso157652MessageSend(n_ai, messageData));
                uint AsTimeout, BsTimeout, CsTarget;
                // Timing and configuration are copied under their own locks, so a change made
                // while this message is in flight only affects later requests.
                lock (m_timing.Lock)
                {
                    AsTimeout = m_timing.AsTimeout;
                    BsTimeout = m_timing.BsTimeout;
                    CsTarget = m_timing.CsTarget;
                }

                // Are we using padding?
                uint WftMax;
                bool usePadding;
                lock (m_configuration.Lock)
                {
                    WftMax = m_configuration.WftMax;
                    // Find out if we are using padding
                    usePadding = (m_configuration.SendHandling & CanFrameHandling.Padding) != 0;
                }

                // Put a request in the Transmit queue
                Transmission transmission = new Transmission(new N_SDU(messageType, n_ai, messageData, length, usePadding, this.settings.AddressConverter), AsTimeout, BsTimeout, CsTarget, WftMax, m_transmitScheduler);
                // An invalid transmission is cancelled with IllegalParameter but still queued, so
                // the transmit thread handles it like any other entry.
                if (!transmission.IsValid)
                {
                    NetworkLayerHandler.log.Private.State("Invalid transmission");
                    transmission.Cancel(Result.IllegalParameter);
                }
                // A refused Add reaches the caller as an exception, not as a Confirm.
                if (!m_transmitQueue.Add(transmission))
                {
                    throw new Exception("Failed to add transmission");
                }
            }
        }

        /// <summary>
        /// Same as Request, but blocks until HandleTransmissionDone or Dispose sets the
        /// transmission's event, then returns its Result. That event is set only on the transmit
        /// thread. So this must not be called from a Confirm handler, nor from an Indication
        /// handler, which runs under the receive lock the transmit thread needs for each send.
        /// </summary>
        public Result RequestConfirm(MessageType messageType, AI n_ai, byte[] messageData, uint length)
        {
            if (m_disposing)
                throw new Exception("Cannot execute RequestConfirm. Disposing resources.");

            using (NetworkLayerHandler.log.Private.Method("RequestConfirm"))
            {
                this.trafficLog.Both.Traffic(new Iso157652MessageSend(n_ai, messageData));
                uint AsTimeout, BsTimeout, CsTarget;
                lock (m_timing.Lock)
                {
                    AsTimeout = m_timing.AsTimeout;
                    BsTimeout = m_timing.BsTimeout;
                    CsTarget = m_timing.CsTarget;
                }

                uint WftMax;
                bool usePadding;
                lock (m_configuration.Lock)
                {
                    WftMax = m_configuration.WftMax;

                    // Find out if we are using padding
                    usePadding = (m_configuration.SendHandling & CanFrameHandling.Padding) != 0;
                }

                // Put a request in the Transmit queue                
                Transmission transmission = new Transmission(new N_SDU(messageType, n_ai, messageData, length, usePadding, this.settings.AddressConverter), AsTimeout, BsTimeout, CsTarget, WftMax, m_transmitScheduler);
                // An invalid request is never queued; the caller gets the result set by Cancel
                // straight away.
                if (!transmission.IsValid)
                {
                    NetworkLayerHandler.log.Private.State("Invalid transmission");
                    transmission.Cancel(Result.IllegalParameter);
                }
                else
                {
                    // The event marks this as a RequestConfirm transmission, so
                    // HandleTransmissionDone wakes it instead of raising Confirm; it is created
                    // before Add so the transmit thread never sees the entry without it.
                    transmission.WakeThreadEvent = new ManualResetEvent(false);

                    if (!m_transmitQueue.Add(transmission))
                    {
                        throw new Exception("Failed to add transmission");
                    }

                    // Wait until transmission is ready and result easiest by waiting for an event.
                    transmission.WakeThreadEvent.WaitOne();
                }

                // This path logs its own confirmation, because HandleTransmissionDone only logs on
                // the Confirm path.
                this.trafficLog.Both.Traffic(new Iso157652MessageReceive(Iso157652MessageReceive.Primitive.Confirm, n_ai, transmission.Result));

                // Return Result
                return transmission.Result;
            }
        }

        public bool ReceptionOngoing(AI ai)
        {
            // Takes the same lock as the receive path, so the answer is consistent with any frame
            // being processed.
            lock (m_receiveQueue)
            {
                return (m_receiveQueue.Get(ai) != null);
            }
        }

        public bool IsConnected 
        { 
            get 
            { 
                return m_dataLinkLayer.IsConnected;
            } 
        }

        #endregion
        
        #region USData Methods for receiving messages
        
        /// <summary>
        ///  Passes messages on to event handlers
        /// </summary>
        /// <param name="messageType">Diagnostics/remote or regular</param>
        /// <param name="n_ai">Address of message sender</param>
        /// <param name="messageData">Message buffer</param>
        /// <param name="length">Length of message buffer</param>
        /// <param name="result">Result of the transmission</param>
        /// <param name="timeStamp">Time of arrival</param>
        private void Invoke(MessageType messageType, AI n_ai, byte[] messageData, uint length, Result result, uint timeStamp)
        {
            // Always called with the receive lock held, so Indication handlers run inside it and
            // hold up frame reception and sending while they execute.
            if (Indication != null)
                Indication(messageType, n_ai, messageData, length, result, timeStamp);
        }

        /// <summary>
        /// Handler for L_Data PDUs on the receive path
        /// All PDUs are stored as N_PDUs. Only if the whole message is received is the message delivered to the commonhandler.
        /// </summary>
        /// <param name="identifier"> Identifier (28 bits) of the data frame </param>
        /// <param name="dlc"> Data Length of the data frame (up to 8 bytes) </param>
        /// <param name="data"> Content of data frame </param>
        /// <param name="timeStamp"> Time Stamp of receiving the data frame </param>
        private void L_DataIndication(Identifier identifier, byte dlc, byte[] data, uint timeStamp)
        {
            // The whole frame is handled under the receive lock, which serialises it with
            // reception timeouts and with each send on the transmit thread.
            lock (m_receiveQueue)
            {
                Duplex duplex;
                bool usePadding; // Using padding, ISO-11898 say no FC frame with dlc < 8
                bool sendWithPadding; // Do we send with padding?
                lock (m_configuration.Lock)
                {
                    duplex = Configuration.Duplex;
                    // Padding is expected on reception unless the Optimization receive flag is set;
                    // sendWithPadding governs the flow control frames this reception will produce.
                    usePadding = (m_configuration.ReceiveHandling & CanFrameHandling.Optimization) == 0;
                    sendWithPadding = (m_configuration.SendHandling & CanFrameHandling.Padding) == CanFrameHandling.Padding;
                }

                // With padding expected, any frame shorter than 8 bytes is dropped without a
                // report; a 3-byte flow control frame, for example, is ignored.
                if (usePadding && (dlc < 8))
                {
                    NetworkLayerHandler.log.Private.State("Incoming frame not padded when padding expected.");
                    return;
                }

                // A missing buffer, or a dlc beyond the buffer, is dropped before any parsing
                // indexes into it.
                if ((data == null) || (dlc > data.Length))
                {
                    NetworkLayerHandler.log.Private.State("Incoming frame shorter than its data length code.");
                    return;
                }

                // Try to parse variable parts into a N_PDU, based on 11 or 29 bit identifier
                N_PDU pdu = N_PDUFactory.Create(identifier, dlc, data, timeStamp, this.settings.AddressConverter);
                // Null means the frame could not be parsed as a network layer PDU, so it is
                // dropped.
                if (pdu == null)
                {
                    NetworkLayerHandler.log.Private.State("Could not create network layer PDU!");
                    return;
                }

                // Create reception                
                Reception reception = null;
                // Incoming frames carry the peer's view of the address; swapping it gives the key
                // under which local transmissions and reception parameters are stored.
                AI ai = pdu.AI.Swap();

                // Timing: N_Ar, N_Br, N_Cr use global default value.
                uint ArTimeout, BrTarget, CrTimeout;
                // These timeouts are only used when a first frame starts a new reception.
                lock (m_timing.Lock)
                {
                    ArTimeout = m_timing.ArTimeout;
                    BrTarget = m_timing.BrTarget;
                    CrTimeout = m_timing.CrTimeout;
                }

                // If it is a Flow Control frame we need to deliver it to right instance
                if (pdu.N_PCItype == N_PCItype.FlowControl)
                {
                    m_monitor.Clock(8);
                    m_monitor.Add(6, 3, 8);

                    // Flow control is always accepted in full duplex, and in half duplex only
                    // while no reception from the same address is running. It is delivered only if
                    // sending is allowed and a transmission for the swapped address exists, and it
                    // never starts a reception.
                    if (duplex == Duplex.Full || m_receiveQueue.Get(pdu.AI) == null)
                    {
                        if (this.m_flowControl.AllowFlowControl(false, ai))
                        {
                            Transmission transmission = m_transmitQueue.Get(ai);
                            if (transmission != null)
                            {
                                // Save timing statistics
                                transmission.IndicationTiming((FlowControlFrame)pdu);

                                transmission.HandleFlowControl((FlowControlFrame)pdu);
                            }
                        }
                    }
                    // Flow control frames stop here whatever their outcome.
                    return;
                }

                // HDX listen-before-talk
                if (duplex == Duplex.Half)
                {
                    // Already Sending (if downloading a service request during fault memory deletion procedure)
                    if (m_transmitQueue.Get(ai) != null)
                    {
                        // In half duplex, frames from a peer we are still sending to are dropped
                        // silently.
                        return;
                    }
                }

                // If it is a reception, Single, FirstFrame begins a reception
                if (pdu.N_PCItype == N_PCItype.SingleFrame)
                {
                    // A single frame needs no timing or flow control parameters.
                    reception = new Reception(usePadding, sendWithPadding, this.settings.AddressConverter);

                    // Append and indicate reception
                    if (!HandleNewReception(reception, pdu, timeStamp))
                    {
                        return;
                    }
                }
                else if (pdu.N_PCItype == N_PCItype.FirstFrame)
                {
                    // If Flow Control is not disabled
                    if (m_flowControl.AllowFlowControl(true, pdu.AI))
                    {
                        // A first frame starts a timed reception using the per-address parameters,
                        // the current timeouts and ReceptionTimeout as the expiry callback.
                        reception = new Reception(m_parameterServer.GetParameters(ai), ArTimeout, BrTarget, CrTimeout, ReceptionTimeout, usePadding, sendWithPadding, this.settings.AddressConverter);

                        // Append and indicate reception
                        if (!HandleNewReception(reception, pdu, timeStamp))
                        {
                            return;
                        }
                    }
                }
                else if (pdu.N_PCItype == N_PCItype.ConsecutiveFrame)
                {
                    // If Flow Control is not disabled
                    if (m_flowControl.AllowFlowControl(true, pdu.AI))
                    {
                        // A consecutive frame with no open reception for its address is ignored.
                        reception = m_receiveQueue.Get(pdu.AI);
                        if (reception == null)
                            return;

                        // Timing: delta between pdu's
                        reception.IndicationTiming((ConsecutiveFrame)pdu);

                        // Append and indicate reception
                        if (!reception.Append(pdu))
                        {
                            // A rejected consecutive frame aborts the reception: it is removed
                            // first, then reported with WrongSN and the data
                            // received so far.
                            m_receiveQueue.Remove(reception);

                            N_SDU reception_sdu = reception.SDU;
                            Invoke(reception_sdu.MessageType, reception_sdu.AI, reception_sdu.MessageData, reception_sdu.Length, Result.WrongSN, timeStamp);

                            return;
                        }
                    }
                }
                // Reached for an unknown frame type, and for first or consecutive frames refused
                // by flow control.
                if (reception == null)
                {
                    NetworkLayerHandler.log.Private.State("Not a network layer frame.");
                    return;
                }

                // Send flow control
                FlowControlFrame flowControl = reception.GetFlowControl();
                if (flowControl != null)
                {
                    reception.PossiblyInsertWaitFrames(m_pduQueue, flowControl);

                    // Send flow control
                    m_pduQueue.Add(flowControl);
                }

                // The first frame notice is raised after its flow control is queued, and carries
                // the total message length.
                if (pdu.N_PCItype == N_PCItype.FirstFrame)
                {
                    N_SDU reception_sdu = reception.SDU;

                    this.trafficLog.Both.Traffic(new Iso157652MessageReceive(Iso157652MessageReceive.Primitive.Indication, reception_sdu.AI, timeStamp));

                    // Indicate N_USData First Frame Indication 
                    m_firstFrameServer.Invoke(reception_sdu.MessageType, reception_sdu.AI, reception_sdu.Length, timeStamp);
                }

                // Is the reception done? ie received all expected frames?
                if (reception.IsDone)
                {
                    // Removed before the Indication, so a handler sees ReceptionOngoing as false
                    // and a new message from the same address can start.
                    m_receiveQueue.Remove(reception);

                    N_SDU reception_sdu = reception.SDU;

                    this.trafficLog.Both.Traffic(new Iso157652MessageReceive(Iso157652MessageReceive.Primitive.Received, reception_sdu.AI, reception_sdu.MessageData, reception_sdu.Length, timeStamp));

                    // Indicate N_USData Result
                    Invoke(reception_sdu.MessageType, reception_sdu.AI, reception_sdu.MessageData, reception_sdu.Length, Result.Ok, timeStamp);
                }
            }
        }

        /// <summary>
        /// Adds the first PDU to a new reception and queues it. If the queue refuses it while a
        /// reception for the same address exists, the old one is removed and reported as
        /// WrongSN, and the new one takes its place. Returns false when the first PDU
        /// is rejected or no replacement was possible.
        /// </summary>
        private bool HandleNewReception(Reception reception, N_PDU pdu, uint timeStamp)
        {
            if (!reception.Append(pdu))
            {
                return false;
            }

            if (!m_receiveQueue.Add(reception))
            {
                Reception existing = m_receiveQueue.Get(pdu.AI);
                if (existing != null)
                {
                    m_receiveQueue.Remove(existing);

                    N_SDU existing_sdu = existing.SDU;

                    Invoke(existing_sdu.MessageType, existing_sdu.AI, existing_sdu.MessageData, existing_sdu.Length, Result.WrongSN, timeStamp);

                    m_receiveQueue.Add(reception);
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called by Reception instances when N_Ar, N_Br, N_Cr timeout expires.
        /// </summary>
        /// <param name="ai">Receiver's address.</param>
        /// <param name="timeStamp">Timestamp of message.</param>
        private void ReceptionTimeout(AI ai, uint timeStamp)
        {
            // Takes the receive lock, so it cannot overlap frame handling; if the reception
            // already finished and was removed, the timeout is ignored.
            lock (m_receiveQueue)
            {
                Reception reception = m_receiveQueue.Get(ai);
                if (reception == null)
                    return;

                m_receiveQueue.Remove(reception);

                Result result = Result.TimeoutCr;
                // Expiry in TimingA is reported as TimeoutA; every other timing phase gives the
                // TimeoutCr.
                if (reception.Timing == TimingType.TimingA)
                {
                    result = Result.TimeoutA;
                }

                N_SDU reception_sdu = reception.SDU;
                Invoke(reception_sdu.MessageType, reception_sdu.AI, reception_sdu.MessageData, reception_sdu.Length, result, timeStamp);
            }
        }

        #endregion

        #region Transmit thread

        /// <summary>
        /// Start the transmit thread.
        /// </summary>
        private void StartTransmitThread()
        {
            m_transmitThread = new Thread(new ThreadStart(RunTransmitThread));
            m_transmitThread.Name = "Network layer - Transmit thread";
            // The run flag is set before Start, so the loop's first check sees it.
            m_runTransmitThread = true;
            m_transmitThread.Start();
        }

        /// <summary>
        /// Stop the transmit thread.
        /// </summary>
        private void StopTransmitThread()
        {
            m_runTransmitThread = false;
            // The loop notices the cleared flag within one WaitTimeout period; Join gives up after
            // ThreadCloseTimeout even if the thread is still running.
            m_transmitThread.Join(FrameServer.ThreadCloseTimeout);
        }

        /// <summary>
        /// Main transmit Thread
        /// </summary>
        private void RunTransmitThread()
        {
            // Index 0 is the PDU queue and index 1 the scheduler. WaitAny reports the lowest
            // signalled index, so a Transmission step runs only on passes where the PDU queue was
            // not the handle reported.
            WaitHandle[] obj = new WaitHandle[2];
            obj[0] = this.m_pduQueue.ElementAvailable;
            obj[1] = this.m_transmitScheduler.ElementAvailable;
            NetworkLayerHandler.log.Private.State("TransmitThreadStarted");
            while (m_runTransmitThread)
            {                
                int waitResult = WaitHandle.WaitAny(obj, this.WaitTimeout);
                if (WaitHandle.WaitTimeout != waitResult)
                {
                    // GetFirst returns the head without removing it. Each path below removes,
                    // rotates or leaves the PDU, and a PDU left in place is retried on the next
                    // inner pass.
                    N_PDU pdu;
                    // First handle all PDUs, in queue
                    for (pdu = m_pduQueue.GetFirst(); pdu != null; pdu = m_pduQueue.GetFirst()) // Send pdus ASAP                    
                    {
                        if (m_monitor.IsOn)
                        {
                            // Set monitor state. WaitHandle.WaitAny is used, calling this often instead of just once.
                            m_monitor.Clock(9);
                        }



                        // Are we allowed to send?
                        bool legalSend = true;
                        // Segmented transmit frames need the sending direction allowed for their
                        // own address, and flow control frames need the receiving direction for
                        // the swapped address; single frames are not checked here.
                        if ((pdu.N_PCItype == N_PCItype.FirstFrame) || (pdu.N_PCItype == N_PCItype.ConsecutiveFrame))
                        {
                            if (!m_flowControl.AllowFlowControl(false, pdu.AI)) // Transmission
                            {
                                legalSend = false;
                            }
                        }
                        else if (pdu.N_PCItype == N_PCItype.FlowControl)
                        {
                            if (!m_flowControl.AllowFlowControl(true, pdu.AI.Swap())) // Reception
                            {
                                legalSend = false;
                            }
                        }

                        // Zero means send now; a PDU that belongs to neither a transmission nor a
                        // reception keeps this value.
                        long wait = 0;

                        if (legalSend)
                        {

                            // If it is a PDU from a transmission, can be single or multiple, timing could be ongoing to check for expired timeouts
                            Transmission transmission = m_transmitQueue.Get(pdu.AI);
                            if ((transmission != null) && (!(pdu is FlowControlFrame)))
                            {
                                // RequestTiming returns how long the frame must still wait, based
                                // on the transmission's timing state, the statistics and the
                                // average N_As measured by the transmitter.
                                wait = transmission.RequestTiming(pdu, m_statistics, m_pduTransmitter.N_AsAverage);
                            }
                            else if (pdu is FlowControlFrame)
                            {
                                // If it is a PDU from a reception, it is an FC
                                lock (m_receiveQueue)
                                {
                                    Reception reception = m_receiveQueue.Get(pdu.AI.Swap());
                                    if (reception != null)
                                    {
                                        wait = reception.RequestTiming(pdu, m_statistics, m_pduTransmitter.N_AsAverage);
                                    }
                                }
                            }

                            if (wait <= 0)
                            {                                

                                m_pduTransmitter.m_monitor = m_monitor;

                                if (m_monitor.IsOn)
                                {
                                    // Mark that we are before calling PDU send();
                                    m_monitor.Clock(10);
                                    // Measure time between sending
                                    m_monitor.Add(7, 9, 10);
                                }


                                // Transmit
                                lock (m_receiveQueue) // Listen-before-talk
                                {
                                    // A blocking send is used only when adaptive blocking is on
                                    // and the frame's transmission reports that separation time
                                    // matters for it. The send runs under the receive lock, so no
                                    // incoming frame is processed while it is being sent.
                                    bool conditionalBlocking = this.EvaluateUnconditionalBlocking(transmission, pdu);

                                    m_pduTransmitter.Send(pdu, conditionalBlocking);

                                    if (m_monitor.IsOn)
                                    {
                                        m_monitor.Clock(11);
                                    }

                                    if ((transmission != null) && (!(pdu is FlowControlFrame)))
                                    {
                                        // Confirming N_As timing can complete the transmission,
                                        // which is then removed and reported at once.
                                        transmission.ConfirmTiming(pdu); // Confirm timing (N_As)

                                        // If it is a transmission, then Transmission could be done
                                        if (transmission.IsDone)
                                        {
                                            this.HandleTransmissionDone(transmission);
                                        }
                                    }
                                    else if (pdu is FlowControlFrame)
                                    {
                                        // If it is a reception, then FC to confirm
                                        lock (m_receiveQueue)
                                        {
                                            Reception reception = m_receiveQueue.Get(pdu.AI.Swap());
                                            if (reception != null)
                                            {
                                                reception.ConfirmTiming(pdu); // Confirm timing (N_Ar)
                                            }
                                        }
                                    }
                                }
                                // ALL GOOD!
                                m_pduQueue.Remove(pdu);
                            }
                            else
                            {
                                // wait > 0 mS                                                                
                                List<N_PDU> list = m_pduQueue.Where(p => p.AI.Equals(pdu.AI)).ToList();
                                // When other addresses have frames queued, a waiting flow control
                                // frame is moved behind them together with all its same-address
                                // frames, while a waiting transmission frame is dropped from the
                                // queue. For example, with [FC to A, CF to B] the FC must wait, so
                                // it moves to the back and the CF to B is tried next.
                                if (m_pduQueue.Count > list.Count)
                                {
                                    if ((transmission == null) || (pdu is FlowControlFrame))
                                    {
                                        // Reception (FlowControl), Put at end, and try some other
                                        foreach (N_PDU other in list)
                                        {
                                            m_pduQueue.Remove(other);
                                            m_pduQueue.Add(other);
                                        }
                                    }
                                    else
                                    {
                                        // Transmission, drop this one, and try some other                                        
                                        m_pduQueue.Remove(pdu);
                                    }
                                }
                                else
                                {
                                    // There was only 1 pdu of this arbitration id, and wait to long,
                                    // then leave CPU to our next frame to get ready to send
                                    if (transmission != null)
                                    {
                                        // When this is the only address queued, the transmission
                                        // steps out of scheduling and goes to the back of the
                                        // transmit queue if another transmission is ready;
                                        // otherwise the thread spins briefly. It then signs up
                                        // again, and the PDU stays at the head to be retried until
                                        // its wait reaches zero.
                                        m_transmitScheduler.SignOff(); // Lets other frame get ready to send.
                                    }
                                    if (m_transmitScheduler.ElementAvailable.WaitOne(0))
                                    {
                                        if (transmission != null)
                                        {
                                            m_transmitQueue.Remove(transmission);
                                            m_transmitQueue.Add(transmission);
                                        }
                                    }
                                    else
                                    {
                                        // If nothing else to schedule, keep things agile
                                        SpinWait spinner = default(SpinWait);
                                        while (spinner.Count < 1000)
                                        {
                                            spinner.SpinOnce();
                                        }
                                    }
                                    if (transmission != null)
                                    {
                                        m_transmitScheduler.SignUp();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A frame whose direction is disabled is discarded without being
                            // reported.
                            m_pduQueue.Remove(pdu); // If this message couldn't send it, all good, escape got what it wanted.
                        }

                        if (m_monitor.IsOn)
                        {
                            // Set monitor state.
                            m_monitor.Clock(12);
                            m_monitor.Add(8, 11, 12);//SF
                        }
                    }

                    // Secondly send transmissions
                    if (waitResult == 1) // Transmissions ready
                    {
                        // Allocate a transmission
                        Transmission transmission = m_transmitScheduler.GetObject();
                        if (transmission != null)
                        {
                            // A transmission that is already done is finalised here without
                            // producing a frame.
                            if (transmission.IsDone)
                            {
                                // Transmission is done, remove it.
                                HandleTransmissionDone(transmission);
                            }
                            else
                            {
                                // Execute next step, should be an PDU returned
                                pdu = transmission.Execute();

                                // When Execute returns no frame, nothing is queued on this pass.
                                if (pdu != null)
                                {
                                    // PDU returned, schedule it.
                                    m_pduQueue.Add(pdu);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the finished transmission, then either wakes the RequestConfirm caller or, for
        /// Request, logs and raises Confirm on the transmit thread; with no Confirm subscriber the
        /// result is dropped without being logged.
        /// </summary>
        private void HandleTransmissionDone(Transmission transmission)
        {
            m_transmitQueue.Remove(transmission);
            if (transmission.WakeThreadEvent != null)
            {
                // RequestConfirm
                // Wake the thread that blocks wait for confirmation.
                transmission.WakeThreadEvent.Set();
            }
            else
            {
                // Request                
                if (Confirm != null)
                {
                    N_SDU transmission_sdu = transmission.SDU;

                    this.trafficLog.Both.Traffic(new Iso157652MessageReceive(Iso157652MessageReceive.Primitive.Confirm, transmission_sdu.AI, transmission.Result));

                    // Indicate N_USData Confirm
                    Confirm(transmission_sdu.MessageType, transmission_sdu.AI, transmission.Result, 0, null);
                }
            }
        }

        private bool EvaluateUnconditionalBlocking(Transmission transmission, N_PDU pdu)
        {
            // Decides whether PduTransmitter.Send blocks for this frame; a frame with no matching
            // transmission is always sent without blocking.
            return this.AdaptiveBlockingSends && transmission != null && transmission.IsSeparationTimeOfConcern(pdu);
        }

        #endregion

        #region IProtocol Members

        /// <summary>
        /// Get helper object for Advanced Network layer flow control control.
        /// </summary>
        public IAdvancedFlowControl AdvancedFlowControl
        {
            get
            {
                // Both flow control properties return the same object, so settings made through
                // either interface are shared.
                return m_flowControl;
            }
        }

        /// <summary>
        /// Get helper object for Network layer flow control control.
        /// </summary>
        public Communication.Iso15765.NetworkLayer.IFlowControl FlowControl
        {
            get
            {
                return m_flowControl;
            }
        }

        /// <summary>
        /// Get helper object for Network layer configuration control.
        /// </summary>
        public IConfiguration Configuration
        {
            get
            {
                return m_configuration;
            }
        }

        /// <summary>
        /// Get helper object for Network layer timing control.
        /// </summary>
        public ITiming Timing
        {
            get
            {
                return m_timing;
            }
        }

		/// <summary>
		/// Get helper object for Network layer statistics.
		/// </summary>
		public IStatistics Statistics
        {
            get
            {
                return m_statistics;
            }
        }
        #endregion
    }
}
