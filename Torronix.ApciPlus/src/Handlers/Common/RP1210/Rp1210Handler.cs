/*
 * Base of the handlers that talk to the vehicle through one RP1210 client. A read thread polls the
 * client for received messages and hands each one to HandleMessage. A failing read is kept, with
 * the time it happened, for GetReadError; a bus off reported by the driver is remembered, and
 * ReconnectIfBusOff then suspends and resumes the connection to get the client going again.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.Common;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.Handlers.Common.RP1210
{
    internal abstract class Rp1210Handler : IReadErrorable, IBussOffHandler, IDisposable
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(Rp1210Handler));

        /// <summary>
        /// Largest message an RP1210 client returns.
        /// </summary>
        private const int ReadBufferSize = 4128;

        /// <summary>
        /// Milliseconds the read thread pauses when nothing was received.
        /// </summary>
        private const int IdleReadPauseMs = 1;

        /// <summary>
        /// Milliseconds the read thread pauses after a failing read.
        /// </summary>
        private const int ErrorReadPauseMs = 100;

        private const int ThreadCloseTimeoutMs = 2000;

        private readonly object syncObject = new object();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private Thread readThread;
        private volatile bool runReadThread;
        private Exception readError;
        private long readErrorTime;
        private volatile bool busOff;

        protected Rp1210Handler(IConnectionInfo connectionInfo)
        {
            this.ConnectionInfo = connectionInfo;
            this.Rp1210Connection = (IRp1210Connection)connectionInfo.Carrier;
        }

        public IConnectionInfo ConnectionInfo { get; private set; }

        public IRp1210Connection Rp1210Connection { get; private set; }

        public bool IsConnected
        {
            get { return this.ConnectionInfo.IsConnected; }
        }

        /// <summary>
        /// Starts the read thread; called by the subclass once it is ready for messages.
        /// </summary>
        protected void StartReading()
        {
            this.runReadThread = true;
            this.readThread = new Thread(this.ReadThread);
            this.readThread.IsBackground = true;
            this.readThread.Name = this.GetType().Name + " - Read thread";
            this.readThread.Start();
        }

        /// <summary>
        /// Handles one received message of the given length.
        /// </summary>
        protected abstract void HandleMessage(byte[] message, int length);

        /// <summary>
        /// The last read error, when it happened within the given number of milliseconds.
        /// </summary>
        public Exception GetReadError(uint timeIntervalMs)
        {
            lock (this.syncObject)
            {
                if (this.readError != null && this.clock.ElapsedMilliseconds - this.readErrorTime <= timeIntervalMs)
                {
                    return this.readError;
                }

                return null;
            }
        }

        /// <summary>
        /// Records a failing RP1210 return code of a send or read.
        /// </summary>
        protected Exception RecordError(Rp1210Function function, int returnCode)
        {
            var exception = new Rp1210Exception(function, (short)returnCode, this.Rp1210Connection, this.ConnectionInfo.Connection?.Adapter);
            if ((ErrorCodes)returnCode == ErrorCodes.ErrBusOff)
            {
                this.busOff = true;
            }

            if (function == Rp1210Function.ReadMessage)
            {
                lock (this.syncObject)
                {
                    this.readError = exception;
                    this.readErrorTime = this.clock.ElapsedMilliseconds;
                }
            }

            return exception;
        }

        public bool ReconnectIfBusOff()
        {
            if (!this.busOff)
            {
                return false;
            }

            var connection = this.ConnectionInfo.Connection;
            if (connection == null)
            {
                return false;
            }

            log.Both.State("Bus off on {0}, reconnecting.", connection);
            connection.Suspend();
            bool resumed = connection.Resume();
            if (resumed)
            {
                this.busOff = false;
            }

            return resumed;
        }

        private void ReadThread()
        {
            var buffer = new byte[ReadBufferSize];
            while (this.runReadThread)
            {
                int length;
                try
                {
                    length = this.Rp1210Connection.ReadMessage(buffer, buffer.Length, 0);
                }
                catch (Exception e)
                {
                    lock (this.syncObject)
                    {
                        this.readError = e;
                        this.readErrorTime = this.clock.ElapsedMilliseconds;
                    }

                    Thread.Sleep(ErrorReadPauseMs);
                    continue;
                }

                if (length > 0)
                {
                    try
                    {
                        this.HandleMessage(buffer, length);
                    }
                    catch (Exception e)
                    {
                        log.Both.Error(e);
                    }
                }
                else if (length < 0)
                {
                    this.RecordError(Rp1210Function.ReadMessage, -length);
                    Thread.Sleep(ErrorReadPauseMs);
                }
                else
                {
                    Thread.Sleep(IdleReadPauseMs);
                }
            }
        }

        public virtual void Dispose()
        {
            this.runReadThread = false;
            if (this.readThread != null && this.readThread != Thread.CurrentThread)
            {
                this.readThread.Join(ThreadCloseTimeoutMs);
            }
        }
    }
}
