/*
 * Keeps, for one MID, the latest values of the requested PIDs and proprietary PIDs, parsed from
 * received message bodies. StartPids and StartPpids place a CPidMonitor at [page, number % 256] in
 * grids of 2 PID pages and 8 PPID pages. MsgReceived takes a body whose first and last bytes
 * CMonitor has already stripped and consumes it one PID record at a time. Monitored PIDs store
 * their bytes with a timestamp, 0xC0 records feed a CMultiSectionMsg that is parsed again once
 * complete, and a 0xFE record is split into proprietary PIDs. CheckPid converts a stored value and
 * reports its time offset from this monitor's creation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers;

namespace Torronix.ApciPlus.ApciWrapper.Monitoring
{
    internal class CMidMonitor
    {
        const int NO_OF_PID_PAGES = 2;
        const int NO_OF_PPID_PAGES = 8;
        /// <summary>
        /// Reference tick for both the validity window and the reported P1 time.
        /// </summary>
        readonly uint m_ulStartTime;
        CMultiSectionMsg multiSectionMsg;
        /// <summary>
        /// Indexed [page, pid]; a null entry means that PID is not monitored.
        /// </summary>
        readonly CPidMonitor[,] m_pPidMonitor = new CPidMonitor[NO_OF_PID_PAGES, 256];
        readonly CPidMonitor[,] m_pPpidMonitor = new CPidMonitor[NO_OF_PPID_PAGES, 256];

        internal CMidMonitor()
        {
            m_ulStartTime = Helper.GetTickCount();
        }

        /// <summary>
        /// Each number is split into page and PID; for example 300 becomes page 1, PID 44. A
        /// repeated number replaces its monitor with a fresh, empty one. If a bad page stops the
        /// loop, the monitors already created for earlier entries stay in place.
        /// </summary>
        ApciDef.ReturnCode Start(List<short> pids, int noOfPages, CPidMonitor[,] pidMonitor )
        {
            if (pids.Count > noOfPages * 256)
            {
                return ApciDef.ReturnCode.PARAMETER_ERROR;
            }

            for (var i = 0; i < pids.Count; i++)
            {
                var pidPage = (byte)(pids[i] / 256);
                var pid = (byte)(pids[i] % 256);
                if (pidPage >= noOfPages)
                {
                    return ApciDef.ReturnCode.PARAMETER_ERROR;
                }
                pidMonitor[pidPage, pid] = new CPidMonitor(pidPage, pid);
            }
            return ApciDef.ReturnCode.OK;
        }
        internal ApciDef.ReturnCode StartPids(List<short> pids)
        {
            return Start(pids, NO_OF_PID_PAGES, m_pPidMonitor);
        }

        internal ApciDef.ReturnCode StartPpids(List<short> ppids)
        {
            return Start(ppids, NO_OF_PPID_PAGES, m_pPpidMonitor);
        }

        /// <summary>
        /// The subtraction is unsigned, so a timestamp earlier than the start wraps to a huge value
        /// and fails. A CPidMonitor that has never received data carries a time MAX_TIME before its
        /// creation, so it fails this check and CheckPid reports TIMEOUT.
        /// </summary>
        bool IsValidTime(uint ulTime)
        {
            return ulTime - m_ulStartTime < CMonitor.MAX_TIME;
        }

        /// <summary>
        /// Out-of-range pages return null. For example, page 2 is valid for PPIDs but gives null
        /// for PIDs.
        /// </summary>
        CPidMonitor GetPidMonitor(byte page, byte pid, bool getProprietary = false)
        {
            if (getProprietary && page < NO_OF_PPID_PAGES)
            {
                return m_pPpidMonitor[page, pid];
            }
            if (!getProprietary && page < NO_OF_PID_PAGES)
            {
                return m_pPidMonitor[page, pid];
            }
            return null;
        }

        /// <summary>
        /// Returns INVALID_APCI_DATA_REQUEST for an unmonitored PID, TIMEOUT when no valid
        /// timestamp exists, and PARAMETER_ERROR when there is no data or the conversion fails.
        /// Only on OK is pulP1Time set to milliseconds since the monitor was created.
        /// </summary>
        internal ApciDef.ReturnCode CheckPid(byte mid, short pidNumber, ConversionDefinition def, bool proprietary,
            out int pulP1Time, double[] pdValue, StringBuilder pszValue)
        {
            pulP1Time = CMonitor.UninitializedP1Time;

            var pidPage = (byte)(pidNumber / 256);
            var pidInPage = (byte)(pidNumber % 256);
            var pPidMonitor = GetPidMonitor(pidPage, pidInPage, proprietary);
            if (pPidMonitor == null)
            {
                return ApciDef.ReturnCode.INVALID_APCI_DATA_REQUEST;
            }

            var ulTime = pPidMonitor.GetTime();
            if (!IsValidTime(ulTime))
            {
                return ApciDef.ReturnCode.TIMEOUT;
            }

            if (pPidMonitor.GetValue(pidPage, pidInPage, def, pdValue, pszValue))
            {
                pulP1Time = (int)(ulTime - m_ulStartTime);
            }
            else
            {
                return ApciDef.ReturnCode.PARAMETER_ERROR;
            }

            return ApciDef.ReturnCode.OK;
        }

        internal void MsgReceived(List<byte> pMsg,bool checkMultiSection = true)
        {
            if(!pMsg.Any())
            {
                return;
            }
            var cmd = pMsg.First();
            var pidPage = (byte)0;
            // A leading 0xFF switches the rest of the body to PID page 1 and is consumed.
            if (cmd == 0xFF)
            {
                pidPage = 1;
                pMsg.RemoveAt(0);
            }

            // Every path in ProcessPidMsg removes at least one byte or clears the list, so the
            // loop ends. A single trailing byte is ignored.
            while (pMsg.Count >= 0x02)
            {
                ProcessPidMsg(pMsg, pidPage);
            }
            if (checkMultiSection)
            {
                // Only the outer call checks; the reprocessing call passes false, so a combined
                // message is parsed once and cannot nest. GetMsg returns the buffer itself, which
                // the inner call consumes before it is dropped.
                if (multiSectionMsg != null && multiSectionMsg.IsComplete()) //Check if there is a section that is complete
                {
                    //Now reprocess the message in case there are PIDs in the combined message
                    MsgReceived(multiSectionMsg.GetMsg(), false);
                    multiSectionMsg = null;
                }
            }
        }
        void ProcessPidMsg(List<byte> pMsg, byte pidPage)
        {
            var pid = pMsg.First();
            pMsg.RemoveAt(0);
            byte dataLength = 0;
            // Length rules: 0x00–0x7F carry one byte, 0x80–0xBF two bytes, 0xC0–0xFD a length byte
            // followed by that many bytes, and 0xFE the rest of the body on page 0. Example:
            // [0x54, 0x20, 0x86, 0x01, 0x02] yields 0x54 with [0x20] and 0x86 with [0x01, 0x02].
            if (pid <= 0x7F)
            {
                dataLength = 1;
            }
            else if (pid <= 0xBF)
            {
                dataLength = 2;
            }
            else if (pid <= 0xFD)
            {
                dataLength = pMsg.First();
                pMsg.RemoveAt(0);
            }
            else if (pid == 0xFE)
            {
                if (pidPage != 0) //Proprietary not on page 0
                {
                    pMsg.Clear(); //PID error
                    return;
                }
                // The count is taken after the PID byte was removed, so the length check below
                // always passes for 0xFE.
                dataLength = (byte)pMsg.Count;
            }
            else if (pid == 0xFF)
            {
                pMsg.Clear();
                return;
            }
            // A record claiming more bytes than remain ends parsing of the whole body.
            if (pMsg.Count < dataLength)
            {
                pMsg.Clear(); //Error not enouch data to evaluate message
                return;
            }
            // The rest of the body goes to multi-section handling and is then discarded, so any
            // record after a 0xC0 is not parsed.
            if (pid == 0xC0) //Message split into two sections
            {
                AddMultiSection(pMsg, pidPage);
                pMsg.Clear();
                return;
            }
            if (pid == 0xFE)
            {
                ProcessProprietaryMsg(pMsg);
                pMsg.Clear(); //Proprietary block takes the rest of the message
                return;
            }
            // Unmonitored PIDs still have their data removed so that parsing stays aligned on the
            // next record.
            var pPidMonitor = GetPidMonitor(pidPage, pid);
            var data = pMsg.Take(dataLength).ToList();
            pMsg.RemoveRange(0, dataLength);
            if (pPidMonitor == null) //PID not monitored
            {
                return;
            }
            pPidMonitor.SetData(data);
        }
        /// <summary>
        /// The first byte here is dropped unread. The next byte is a length that must equal the
        /// number of bytes left after it, and the byte after that selects the proprietary page
        /// through GetPpidPage. Any mismatch abandons the block silently.
        /// </summary>
        void ProcessProprietaryMsg(List<byte> pMsg)
        {
            if (pMsg.Count < 3)
            {
                return;
            }
            pMsg.RemoveAt(0); //Remove PID
            var length = pMsg.First();
            pMsg.RemoveAt(0); //Remove length
            if (length != pMsg.Count)
            {
                return;
            }
            var ppidPage = GetPpidPage(pMsg.First());
            if (ppidPage < 1 || ppidPage > 8)
            {
                return;
            }
            // Converts the 1–8 page code to the 0-based grid index.
            ppidPage--;
            pMsg.RemoveAt(0);
            // ProcessPpidMsg removes header bytes from the list in place and returns only the data
            // length, which Skip then drops. When data is short it returns the full length, so
            // Skip empties the list and the loop ends.
            while (pMsg.Count >= 2)
            {
                var dataLength = ProcessPpidMsg(pMsg, ppidPage);
                pMsg = pMsg.Skip(dataLength).ToList();
            }
        }
        /// <summary>
        /// Same length rules as for PIDs, except that every code from 0xC0 upward reads a length
        /// byte.
        /// </summary>
        byte ProcessPpidMsg(List<byte> pMsg, byte ppidPage)
        {
            var totalLength = pMsg.Count;
            var ppid = pMsg.First();
            pMsg.RemoveAt(0);
            byte dataLength = 0;
            if (ppid <= 0x7F)
            {
                dataLength = 1;
            }
            else if (ppid <= 0xBF)
            {
                dataLength = 2;
            }
            else if (ppid <= 0xFF)
            {
                dataLength = pMsg.First();
                pMsg.RemoveAt(0);
            }
            if (pMsg.Count < dataLength)
            {
                return (byte)totalLength; // Not enough data
            }
            // The caller has already lost the header bytes through RemoveAt on the shared list, so
            // only the data length is returned for skipping.
            var bytes = dataLength; // Header bytes are already removed from pMsg
            var pPpidMonitor = GetPidMonitor(ppidPage, ppid, true);
            if (pPpidMonitor == null)
            {
                return bytes;
            }
            pPpidMonitor.SetData(pMsg.Take(dataLength).ToList());
            return bytes;
        }
        /// <summary>
        /// Any code outside these eight returns 0, which ProcessProprietaryMsg rejects.
        /// </summary>
        static byte GetPpidPage(byte pcmd)
        {
            switch (pcmd)
            {
                case 0xD4:
                    return 1;
                case 0xD3:
                    return 2;
                case 0xD2:
                    return 3;
                case 0xDE:
                    return 4;
                case 0xF5:
                    return 5;
                case 0xF6:
                    return 6;
                case 0xF7:
                    return 7;
                case 0xF8:
                    return 8;
            }
            return 0;
        }
        /// <summary>
        /// A second byte whose low nibble is 0 starts a new reassembly and discards any pending
        /// one. Other sections are appended only if a reassembly is pending. Input shorter than 3
        /// bytes is ignored.
        /// </summary>
        void AddMultiSection(List<byte> pMsg, byte pidPage)
        {
            if (pMsg.Count < 3)
            {
                return;
            }
            if ((pMsg.ElementAt(1) & 0x0F) == 0) // New message
            {
                multiSectionMsg = new CMultiSectionMsg(pMsg, pidPage);
                return;
            }
            multiSectionMsg?.Append(pMsg, pidPage);
        }
    }
}
