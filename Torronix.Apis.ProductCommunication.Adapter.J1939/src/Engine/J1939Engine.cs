/*
 * Runs J1939 request/response exchanges over an RP1210 adapter taken from the connection's
 * carrier. RequestPgn is the entry point. Under one lock it resets the adapter's receive filters,
 * drains pending frames, opens filters for the expected reply and may claim an address. It then
 * calls AttemptToRequestPgn, which sends a 9-byte request frame and polls ReadMessage until a
 * timeout, turning raw frames into J1939Message objects. The filter, buffer, address-claim, echo
 * and timeout helpers each send RP1210 commands under the same lock; because .NET monitors are
 * reentrant, they can be called both from RequestPgn and on their own. Echo state set by
 * SetEchoMode changes how every later frame is parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Rp1210;
using Torronix.Apis.Logging;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public class J1939Engine : IJ1939Engine
    {
        #region private consts

        /// <summary>
        /// Pause placed between filter changes, buffer drains and the request send in RequestPgn
        /// and AttemptToRequestPgn.
        /// </summary>
        private const int EngineRequestPgnPeriodicalSleepIntervalMs = 15;
        /// <summary>
        /// When true, the read loop in AttemptToRequestPgn stops at the first empty or rejected
        /// read once at least one frame has been accepted.
        /// </summary>
        private const bool EngineRequestPgnBreakOnFirstInvalidRead = true;
        private const int CalibrationRequestDefaultCalibrationDetectionTimeoutMs = 1500;
        private const int FaultClearingDefaultFaultClearingTimeoutMs = 1500;
        private const int FaultRequestDefaultFaultDetectionTimeoutMs = 1500;
        private const int NetworkRequestDefaultNetworkDetectionTimeoutMs = 2000;
        private const int ReadinessRequestDefaultReadinessDetectionTimeoutMs = 1500;
        /// <summary>
        /// Upper bound on request rounds in RequestPgn; extra rounds happen only for unacknowledged
        /// requests that returned nothing.
        /// </summary>
        private const int EngineRequestPgnNumberOfAttempts = 2;
        /// <summary>
        /// Size of the receive buffer handed to the adapter on each read; the frame is then copied
        /// down to the length the driver reports.
        /// </summary>
        private const int MaxBufferSize = 127;
        /// <summary>
        /// Requesting any of these PGNs makes the engine claim ClientAddress first, if it has not
        /// done so yet.
        /// </summary>
        private static readonly int[] FaultRequestPgns = { J1939Definitions.PgnDm29, J1939Definitions.PgnDm1, J1939Definitions.PgnDm2, J1939Definitions.PgnDm6, J1939Definitions.PgnDm12, J1939Definitions.PgnDm23, J1939Definitions.PgnDm26, J1939Definitions.PgnDm27, J1939Definitions.PgnDm28 };

        #endregion

        private readonly IConnection connection;
        private readonly IRp1210Connection rp1210Connection;
        private readonly ILog log;
        /// <summary>
        /// Set after the first fault-PGN request, so the address claim runs at most once per engine
        /// instance.
        /// </summary>
        private bool isAddressClaimed;
        /// <summary>
        /// Null until SetEchoMode succeeds; frame parsing treats null as echo off.
        /// </summary>
        private bool? isEchoModeOn;

        /// <summary>
        /// Sent as the source address of every request frame and also used in the receive filters
        /// and the address claim; the constructor sets it to 249.
        /// </summary>
        public byte ClientAddress { get; set; }

        /// <summary>
        /// Serialises all adapter traffic; the helper methods lock it again, which the reentrant
        /// monitor allows when they run inside RequestPgn.
        /// </summary>
        private readonly object lockObj = new object();

        public J1939Engine(ILog log, IConnection connection)
        {
            log.Trace("Entering");

            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            // The engine calls the RP1210 driver directly, so a connection whose carrier is not an
            // IRp1210Connection is refused here.
            var rp1210Connection = connection.Info.Carrier as IRp1210Connection;
            if (null == rp1210Connection)
            {
                throw new ArgumentException(string.Format("{0} is not of type {1}", "Carrier", typeof(IRp1210Connection)));
            }

            this.connection = connection;
            this.rp1210Connection = rp1210Connection;
            this.log = log;

            ClientAddress = 249;

            log.Trace("Leaving");
        }

        /// <summary>
        /// Returns the accepted reply frames, or a single error entry if an attempt threw. An empty
        /// list means nothing valid arrived on any attempt. timeout is in milliseconds and applies
        /// to each attempt separately, as measured by AttemptToRequestPgn.
        /// </summary>
        public List<IJ1939Message> RequestPgn(byte dAddress, byte sAddress, int pgn, byte priority, int timeout, bool acknowledge = false)
        {
            log.Trace("Entering");
            log.Trace(string.Format("Requesting PGN dAddress:'{0}', sAddress:'{1}', PGN:'{2}', Priority:'{3}', Timeout:'{4}', Acknowledge:'{5}'.", dAddress, sAddress, pgn, priority, timeout, acknowledge));
            var result = new List<IJ1939Message>();
            var numberOfAttempts = EngineRequestPgnNumberOfAttempts;

            lock (lockObj)
            {
                try
                {
                    if (null == connection)
                    {
                        throw new Exception("J1939Engine::RequestPGN() Adapter not available");
                    }

                    // Closing all filters and draining before the new filter is added keeps frames
                    // from an earlier request out of this one.
                    FiltersDiscardAll();
                    System.Threading.Thread.Sleep(EngineRequestPgnPeriodicalSleepIntervalMs);
                    ClearRxBuffer();
                    System.Threading.Thread.Sleep(EngineRequestPgnPeriodicalSleepIntervalMs);
                    AddFilter(pgn, sAddress, priority);

                    // For DM11, DM3 and acknowledged requests, the ACK PGN from dAddress is also
                    // let through, so an ACK or NACK reply can reach the read loop.
                    if (pgn == J1939Definitions.PgnDm11 || pgn == J1939Definitions.PgnDm3 || acknowledge)
                    {
                        log.Trace(string.Format("Adding PGN_ACK filter for address:'{0}' PGN:'{1}'.", dAddress, pgn));
                        AddFilter((int)J1939Pids.ACK, dAddress, priority);
                    }

                    // isAddressClaimed is set whatever ClaimAddress returns, so a failed claim is
                    // not retried on later requests.
                    if (!isAddressClaimed && FaultRequestPgns.Contains(pgn))
                    {
                        log.Trace(string.Format("Attempting to claim address for PGN:'{0}' and Source Address is '{1}'.", pgn, sAddress));
                        ClaimAddress();
                        isAddressClaimed = true;
                    }

                    System.Threading.Thread.Sleep(EngineRequestPgnPeriodicalSleepIntervalMs);
                    do
                    {
                        // Each round drains again, so frames that arrived between rounds are not
                        // taken for replies.
                        ClearRxBuffer();
                        System.Threading.Thread.Sleep(EngineRequestPgnPeriodicalSleepIntervalMs);

                        try
                        {
                            var responses = AttemptToRequestPgn(dAddress, sAddress, pgn, priority, timeout, acknowledge);
                            result.AddRange(responses);
                        }
                        catch (Rp1210Exception rx)
                        {
                            // An error ends the rounds and is returned as an entry carrying the
                            // driver's error code; other exceptions below get an empty code, which
                            // leaves Error false.
                            log.Error(string.Format("{0}", rx));
                            result.Add(new J1939Message(rx.ErrorCode.ToString(), rx.Message, sAddress, pgn));
                            break;
                        }
                        catch (Exception ex)
                        {
                            log.Error(string.Format("{0}", ex));
                            result.Add(new J1939Message(string.Empty, ex.Message, sAddress, pgn));
                            break;
                        }
                        // Acknowledged requests get a single round; others repeat only while
                        // nothing came back, so with the default of 2 there are at most two
                        // rounds.
                        numberOfAttempts--;

                    } while (acknowledge == false && result.Count == 0 && numberOfAttempts > 0);

                    log.Trace("Leaving");
                    return result;
                }
                finally
                {
                    // Runs on every exit, including exceptions during filter setup, so the adapter
                    // is left with all filters discarding and an empty receive buffer.
                    FiltersDiscardAll();
                    System.Threading.Thread.Sleep(EngineRequestPgnPeriodicalSleepIntervalMs);
                    ClearRxBuffer();
                }
            }
        }

        /// <summary>
        /// Sends one request and collects replies until timeout ms have passed or a stop rule
        /// fires. If a read throws, only the error entry is returned and frames already collected
        /// are dropped; otherwise the collected frames are returned in arrival order.
        /// </summary>
        private IEnumerable<J1939Message> AttemptToRequestPgn(byte dAddress, byte sAddress, int pgn, byte priority, int timeout, bool acknowledge)
        {
            log.Trace("Entering");

            var failures = new List<J1939Message>();
            var datas = new List<J1939Message>();

            var msg = CreatePgnRequestMessage(dAddress, pgn, priority);

            // The send blocks, while the reads below are non-blocking polls.
            SendMessage(msg, true);
            System.Threading.Thread.Sleep(EngineRequestPgnPeriodicalSleepIntervalMs);

            var sw = Stopwatch.StartNew();

            do
            {
                try
                {
                    var message = ReadMessage(false);
                    if (message == null || !message.Any())
                    {
                        // Acknowledged requests give up after 300 ms of empty reads, even when
                        // timeout is longer.
                        if (acknowledge && sw.ElapsedMilliseconds > 300)
                        {
                            break;
                        }

                        log.Trace(string.Format("Read message pump. No data, Time:'{0} ms'.", sw.ElapsedMilliseconds));
                        // With the break flag set, an empty read after at least one accepted frame
                        // is taken as the end of the reply.
                        if (datas.Count > 0 && EngineRequestPgnBreakOnFirstInvalidRead)
                        {
                            break;
                        }

                        System.Threading.Thread.Sleep(25); // Try to avoid a turbo-error from RP1210. Should not have were, but we have...
                        continue;
                    }

                    if (acknowledge)
                    {
                        log.Trace(string.Format("Nack:'{0}', Address:'{1}', Time:'{2} ms'.", message[10], dAddress, sw.ElapsedMilliseconds));
                    }

                    log.Trace(string.Format("Read message pump. Message:'{0}'. Length:'{1}' Echo:{2}. Time:'{3} ms'.", BitConverter.ToString(message), message.Length, isEchoModeOn, sw.ElapsedMilliseconds));

                    // The echo state decides the field offsets used by J1939Message.ParseMessage.
                    var data = new J1939Message(message, message.Length, isEchoModeOn.GetValueOrDefault());
                    // A true result here means the frame is rejected, not accepted.
                    if (IsJ1939MessageValid(data, sAddress, pgn))
                    {
                        log.Trace("Read message pump. Wrong data.");
                        if (datas.Count > 0 && EngineRequestPgnBreakOnFirstInvalidRead)
                        {
                            break;
                        }
                    }
                    else if (datas.Count == 0 || !datas[datas.Count - 1].Equals(data))
                    {
                        // Only back-to-back duplicates are skipped, because the frame is compared
                        // with the last accepted one; an acknowledged request stops at its first
                        // accepted frame.
                        datas.Add(data);

                        if (acknowledge)
                        {
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(25); // Try to avoid a turbo-error from RP1210. Should not have were, but we have...
                }
                catch (Rp1210Exception rx)
                {
                    failures.Add(new J1939Message(rx.ErrorCode.ToString(), rx.Message, sAddress, pgn));
                    break;
                }
                catch (Exception ex)
                {
                    failures.Add(new J1939Message(string.Empty, ex.Message, sAddress, pgn));
                    break;
                }
            }
            while (sw.ElapsedMilliseconds < timeout);

            // In this case the collected frames are copied in through Except, so the returned list
            // holds data rather than errors.
            if (failures.Count == 0)
            {
                failures.AddRange(datas.Except(failures));
            }

            sw.Stop();
            log.Trace(string.Format("Destination Address:'{0}', Source Address:'{1}', PGN:'{2}', Priority:'{3}', Number of Messages:'{4}', Time:'{5} ms'.", dAddress, sAddress, pgn, priority, failures.Count, sw.ElapsedMilliseconds));
            log.Trace("Leaving");
            return failures;
        }

        /// <summary>
        /// Returns true when the frame should be rejected. That happens when its source differs
        /// from sAddress, with 255 accepting any source, or when it is an ACK or NACK for a PGN
        /// other than pgn. A frame of another PGN that is neither ACK nor NACK is not rejected.
        /// Response is read only when AcknowledgeStatus is not NA, which already implies a non-null
        /// Response.
        /// </summary>
        private static bool IsJ1939MessageValid(IJ1939Message data, byte sAddress, int pgn)
        {
            return (data.SourceAddress != sAddress && sAddress != 255) ||
            (data.Pgn != pgn && data.AcknowledgeStatus != J1939Acknowledge.NA && data.Response.RequestedPgn != pgn);
        }

        /// <summary>
        /// Builds the 9-byte send frame. Bytes 0–2 hold the request PGN, byte 3 the priority, byte
        /// 4 ClientAddress as source, byte 5 dAddress and bytes 6–8 the requested PGN. Each PGN
        /// takes the first three bytes of BitConverter output, so only its low 24 bits are sent,
        /// least significant first on little-endian hosts.
        /// </summary>
        private byte[] CreatePgnRequestMessage(byte dAddress, int pgn, byte priority)
        {
            log.Trace("Entering");

            var pgnRequestMessageData = new byte[9];

            Array.Copy(BitConverter.GetBytes((int)J1939Pids.PGNRequest), 0, pgnRequestMessageData, 0, 3);
            pgnRequestMessageData[3] = priority;
            pgnRequestMessageData[4] = ClientAddress;
            pgnRequestMessageData[5] = dAddress;
            Array.Copy(BitConverter.GetBytes(pgn), 0, pgnRequestMessageData, 6, 3);

            log.Trace("pgnRequestMessageData is " + BitConverter.ToString(pgnRequestMessageData));
            log.Trace("Leaving");
            return pgnRequestMessageData;
        }

        /// <summary>
        /// Reads one frame from the adapter. A zero or negative length from the driver becomes an
        /// empty array, so callers only test for emptiness. block is passed to the driver as 1 or
        /// 0.
        /// </summary>
        private byte[] ReadMessage(bool block)
        {
            log.Trace("Entering");

            var result = new byte[MaxBufferSize];
            short blockAsShort = block ? (short)1 : (short)0;
            var len = rp1210Connection.ReadMessage(result, result.Length, blockAsShort);

            if (len <= 0)
            {
                return Array.Empty<byte>();
            }

            var message = new byte[len];
            Array.Copy(result, message, len);

            log.Trace(string.Format("Result:'{0}'. Length:'{1}'.", BitConverter.ToString(message), len));
            log.Trace("Leaving");

            return message;
        }

        private void SendMessage(byte[] msg, bool block)
        {
            log.Trace("Entering");
            // The length is fixed at 9, matching the frame built by CreatePgnRequestMessage.
            rp1210Connection.SendMessage(msg, 9, System.Convert.ToByte(block));
            log.Trace("Leaving");
        }

        /// <summary>
        /// RequestPgn calls this after FiltersDiscardAll, once for the reply and once more for the
        /// ACK when needed; it sets the filter type first, then sends the 7-byte filter.
        /// </summary>
        private void AddFilter(int pgn, byte sourceAddress, byte priority)
        {
            lock (lockObj)
            {
                log.Trace("Entering");

                var filterMask = new byte[7];
                filterMask[0] = 0;
                var result = rp1210Connection.SendCommand((short)CommandNumbers.RP1210_Set_J1939_Filter_Type, filterMask, 1);
                log.Trace(string.Format("Result:'SetJ1939FilterType': {0}", result));

                // A source of 255 gets a different flags byte than a specific source, in line with
                // IsJ1939MessageValid accepting any source for 255.
                filterMask[0] = sourceAddress == 255 ? (byte)1 : (byte)5;
                // Only the low three bytes of pgn are copied.
                Array.Copy(BitConverter.GetBytes(pgn), 0, filterMask, 1, 3);
                filterMask[4] = priority;
                filterMask[5] = sourceAddress;
                filterMask[6] = ClientAddress;
                result = rp1210Connection.SendCommand(4, filterMask, 7);
                log.Trace(string.Format("Result:'SetMessageFilteringForJ1939': {0}", result));

                log.Trace("Leaving");
            }
        }

        public short RemoveAllFilters() // kept public as may be useful for debugging
        {
            lock (lockObj)
            {
                log.Trace("Entering");
                var cmdMsg = new byte[1];
                var result = rp1210Connection.SendCommand(3, cmdMsg, 0);
                log.Trace("Leaving");
                return result;
            }
        }

        /// <summary>
        /// Sets the filter type and then discards every filter. The returned code comes from the
        /// second command, so a failure of the first shows only in the log.
        /// </summary>
        public short FiltersDiscardAll()
        {
            lock (lockObj)
            {
                log.Trace("Entering");
                var filterMask = new byte[1];
                filterMask[0] = 0;
                var result = rp1210Connection.SendCommand((short)CommandNumbers.RP1210_Set_J1939_Filter_Type, filterMask, 1);
                log.Trace(string.Format("Result:'SetJ1939FilterType': {0}", result));

                result = rp1210Connection.SendCommand(17, Array.Empty<byte>(), 0);
                log.Trace(string.Format("Result:'SetAllFilterStatesToDiscard': {0}", result));
                log.Trace("Leaving");
                return result;
            }
        }

        public short FiltersPassAll() // kept public as may be useful for debugging
        {
            lock (lockObj)
            {
                log.Trace("Entering");
                var cmdMsg = new byte[1];
                var result = rp1210Connection.SendCommand(3, cmdMsg, 0);
                log.Trace(string.Format("Result:'SetAllFilterStatesToPass': {0}", result));
                log.Trace("Leaving");
                return result;
            }
        }

        /// <summary>
        /// Drains the receive queue with non-blocking reads until one comes back empty. A read that
        /// throws ends the drain and is only logged, so callers carry on even if frames are left
        /// unread.
        /// </summary>
        private void ClearRxBuffer()
        {
            lock (lockObj)
            {
                log.Trace("Entering");

                try
                {
                    while (ReadMessage(false).Length != 0) ;

                    log.Trace("Leaving");

                    return;
                }
                catch (Exception rx)
                {
                    log.Error(string.Format("{0}", rx));
                }

                log.Trace("Leaving");
            }
        }

        /// <summary>
        /// Returns the driver's result, or -1 if building or sending the claim threw. The pause
        /// runs before the lock is taken.
        /// </summary>
        public short ClaimAddress()
        {
            System.Threading.Thread.Sleep(EngineRequestPgnPeriodicalSleepIntervalMs);

            lock (lockObj)
            {
                log.Trace("Entering");

                short result;
                try
                {
                    var random = new Random();

                    var cmdMsg = new byte[10];
                    // Byte 0 is the address to protect. Bytes 1–8 get random values 0–99 from a
                    // new Random on each call, so repeated claims carry different values. Byte 9
                    // stays 0.
                    cmdMsg[0] = ClientAddress;

                    for (var i = 1; i <= 8; i++)
                    {

                        var randomValue = random.Next(0, 100);
                        cmdMsg[i] = System.Convert.ToByte(randomValue);
                    }

                    cmdMsg[9] = 0;
                    result = rp1210Connection.SendCommand((short)CommandNumbers.RP1210_Protect_J1939_Address, cmdMsg, 10);
                }
                catch (Exception rx)
                {
                    log.Error(string.Format("{0}", rx));
                    result = -1;
                }

                log.Trace("Leaving");
                return result;
            }
        }
        
        /// <summary>
        /// Encodes timeout as two bytes whose product is the smallest one at or above it: msg[0] is
        /// ceil(timeout/255) and msg[1] the least value with msg[0]*msg[1] &gt;= timeout. For 1000,
        /// msg[0]=4, 4*255-1000=20, floor(20/4)=5 and msg[1]=250, giving 1000. For 200, msg[0]=1
        /// and msg[1]=200; for 0 both are 0. The scheme only fits timeouts up to 255*255. Returns
        /// true when the driver answers 0.
        /// </summary>
        public bool SetBlockTimeout(int timeout) // kept public as may be useful for debugging or choosing speed
        {
            lock (lockObj)
            {
                log.Trace("Entering");

                var success = false;
                try
                {
                    var msg = new byte[2];
                    var multiplier = 0.0f;
                    multiplier = timeout / 255f;
                    multiplier = (float)Math.Ceiling(multiplier);

                    msg[0] = (byte)multiplier;
                    if (msg[0] > 1)
                    {
                        multiplier = ((multiplier * 255) - timeout);
                        multiplier = (float)Math.Floor(multiplier / msg[0]);
                        msg[1] = (byte)(255 - multiplier);
                    }
                    else
                    {
                        msg[1] = (byte)timeout;
                    }

                    var result = rp1210Connection.SendCommand(215, msg, 2);
                    log.Trace(string.Format("Set Blocking Timeout:'{0}'. Result:'{1}'. Message:'{2}'.", timeout, result, BitConverter.ToString(msg)));
                    success = result == 0;
                }
                catch (Exception e)
                {
                    log.Error(string.Format("{0}", e));
                }

                log.Trace("Leaving");
                return success;
            }
        }

        /// <summary>
        /// echoMode is converted before the try, so a value outside 0–255 throws OverflowException
        /// to the caller. isEchoModeOn changes only when the driver returns 0, and is true only for
        /// 1.
        /// </summary>
        public bool SetEchoMode(short echoMode) // kept public as may be useful for debugging or choosing speed
        {
            lock (lockObj)
            {
                log.Trace("Entering");

                var cmd = new byte[1];
                cmd[0] = System.Convert.ToByte(echoMode);
                var success = false;

                try
                {
                    success = rp1210Connection.SendCommand((short)CommandNumbers.RP1210_Echo_Transmitted_Messages, cmd, 1) == 0;

                    if (success)
                    {
                        isEchoModeOn = echoMode == 1;
                    }
                }
                catch (Exception e)
                {
                    log.Error(string.Format("{0}", e));
                }

                log.Trace("Leaving");
                return success;
            }
        }
    }
}
