/*
 * Keeps a registry of per-MID monitors, plus an optional per-MID count of received messages. Start
 * and Stop replace or remove the CMidMonitor for a MID. MsgReceived counts each frame by its first
 * byte, strips the first and last bytes, and hands the body to that MID's monitor. CheckPid reads
 * stored values back. Every method that touches the registry or the counters does so under the
 * m_cs lock, so a frame is parsed completely before another call sees the monitors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers;
using Win32;

namespace Torronix.ApciPlus.ApciWrapper.Monitoring
{
    internal class CMonitor
    {
        /// <summary>
        /// One day in milliseconds (86,400,000). It bounds value validity and back-dates fresh
        /// CPidMonitor timestamps.
        /// </summary>
        internal const uint MAX_TIME = 24 * 60 * 60 * 1000;

        /// <summary>
        /// Indexed directly by the MID byte, so every possible MID has a slot.
        /// </summary>
        readonly CMidMonitor[] m_pMidMonitors = new CMidMonitor[256];
        ApciDef.MidMonitorStruct m_midBroadcastMonitor;
        uint m_ulStartTimeMonitoringMids;
        readonly CRITICAL_SECTION m_cs = new CRITICAL_SECTION();
        internal const int UninitializedP1Time = -1;

        /// <summary>
        /// Counting starts enabled with a start tick of 0, so until StartMonitoringMids is called,
        /// the first GetMonitoredMids reports the time since tick zero.
        /// </summary>
        internal CMonitor()
        {
            for (var i = 0; i < 256; i++)
            {
                m_pMidMonitors[i] = null;
            }
            m_midBroadcastMonitor = new ApciDef.MidMonitorStruct();
            m_ulStartTimeMonitoringMids = 0;
        }
        internal ApciDef.ReturnCode CheckPid(byte mid, short pid, ConversionDefinition definition, bool isPpid,
            out int p1Time, double[] value, StringBuilder pszValue)
        {
            p1Time = UninitializedP1Time;
            lock (m_cs)
            {
                var pMidMonitor = GetMidMonitor(mid);
                return pMidMonitor == null
                    ? ApciDef.ReturnCode.INVALID_APCI_DATA_REQUEST
                    : pMidMonitor.CheckPid(mid, pid, definition, isPpid, out p1Time, value, pszValue);
            }
        }

        /// <summary>
        /// Null lists are rejected before anything changes. Any existing monitor for the MID is
        /// replaced. If the PIDs fail, the PPIDs are not tried, and on any failure the MID is left
        /// with no monitor at all, not even the previous one. The lock is re-entrant, so the nested
        /// Stop calls do not block.
        /// </summary>
        internal ApciDef.ReturnCode Start(byte mid, List<short> pids, List<short> ppids)
        {
            if (pids == null || ppids == null)
            {
                return ApciDef.ReturnCode.PARAMETER_ERROR;
            }
            ApciDef.ReturnCode retVal;
            lock (m_cs)
            {
                Stop(mid);
                m_pMidMonitors[mid] = new CMidMonitor();
                retVal = m_pMidMonitors[mid].StartPids(pids);
                if (retVal != ApciDef.ReturnCode.OK)
                {
                    Stop(mid);
                }
                if (retVal == ApciDef.ReturnCode.OK)
                {
                    retVal = m_pMidMonitors[mid].StartPpids(ppids);
                    if (retVal != ApciDef.ReturnCode.OK)
                    {
                        Stop(mid);
                    }
                }
            }
            return retVal;
        }

        internal ApciDef.ReturnCode Stop(byte mid)
        {
            lock (m_cs)
            {
                m_pMidMonitors[mid] = null;
            }
            return ApciDef.ReturnCode.OK;
        }

        internal ApciDef.ReturnCode StartMonitoringMids()
        {
            lock (m_cs)
            {
                m_midBroadcastMonitor = new ApciDef.MidMonitorStruct();
                m_ulStartTimeMonitoringMids = Helper.GetTickCount();
            }
            return ApciDef.ReturnCode.OK;
        }

        /// <summary>
        /// A null counter turns off counting in MsgReceived and makes GetMonitoredMids return
        /// INVALID_APCI_DATA_REQUEST.
        /// </summary>
        internal ApciDef.ReturnCode StopMonitoringMids()
        {
            lock (m_cs)
            {
                m_midBroadcastMonitor = null;
                m_ulStartTimeMonitoringMids = 0;
            }
            return ApciDef.ReturnCode.OK;
        }

        /// <summary>
        /// Each call reports the interval since the previous call or start, then resets. Example:
        /// counting started at tick 1000 and this call at tick 6000 reports 5000 ms, and the next
        /// interval starts at 6000.
        /// </summary>
        internal ApciDef.ReturnCode GetMonitoredMids(out ApciDef.MidMonitorStruct pMidMonitorStruct)
        {
            pMidMonitorStruct = null;

            lock (m_cs)
            {
                if (m_midBroadcastMonitor == null)
                {
                    return ApciDef.ReturnCode.INVALID_APCI_DATA_REQUEST;
                }

                var ulNow = Helper.GetTickCount();
                // ToArray copies the counts, so the snapshot stays intact after the counters are
                // replaced.
                pMidMonitorStruct = new ApciDef.MidMonitorStruct
                {
                    ulMIDMessageCount = m_midBroadcastMonitor.ulMIDMessageCount.ToArray(),
                    ulMonitoredTime = ulNow - m_ulStartTimeMonitoringMids
                };
                m_midBroadcastMonitor = new ApciDef.MidMonitorStruct();
                m_ulStartTimeMonitoringMids = ulNow;
                return ApciDef.ReturnCode.OK;
            }
        }

        /// <summary>
        /// Only the first length bytes are used. Frames shorter than two bytes are ignored, and
        /// every other frame is counted even when its MID has no monitor.
        /// </summary>
        internal void MsgReceived(byte[] receivedMsg,byte length)
        {
            var pMsg = receivedMsg.Take(length).ToList();
            if (pMsg.Count < 2) // Msg must be at least two bytes, MID and CRC
            {
                return;
            }
            lock (m_cs)
            {
                var mid = pMsg.First();
                //Monitor any mid
                if (m_midBroadcastMonitor != null)
                {
                    ++m_midBroadcastMonitor.ulMIDMessageCount[mid];
                }
                var pMidMonitor = GetMidMonitor(mid);
                if (pMidMonitor == null)
                {
                    return;
                }
                // Example: [0x80, 0x54, 0x20, 0x0C] becomes the body [0x54, 0x20].
                pMsg.RemoveAt(0); //Remove MID
                pMsg.RemoveAt(pMsg.Count - 1); //Remove CRC
                pMidMonitor.MsgReceived(pMsg);
            }
        }

        CMidMonitor GetMidMonitor(byte mid)
        {
            return m_pMidMonitors[mid];
        }
    }
}
