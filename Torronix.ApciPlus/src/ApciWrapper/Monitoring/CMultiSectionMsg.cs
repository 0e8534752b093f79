/*
 * Rebuilds a PID value that arrives split over several 0xC0 records into one body that
 * CMidMonitor.MsgReceived can parse again. The constructor takes the first section: it writes the
 * page marker, PID and length header and works out the expected size. Append adds later sections
 * only when their number is exactly one above the last one accepted and their PID matches.
 * IsComplete reports when the last section number has been reached and the size matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.ApciWrapper.Monitoring
{
    internal class CMultiSectionMsg
    {
        byte m_totalLength;
        byte m_total;
        byte m_current;
        List<byte> m_msg = new List<byte>();

        internal CMultiSectionMsg(List<byte> pMsg, byte pidPage)
        {
            if (pidPage == 1)
            {
                m_msg.Add(0xFF);
            }
            var pid = pMsg.First();
            pMsg.RemoveAt(0);
            m_msg.Add(pid);
            // The high nibble of the section byte is the number of the final section.
            m_total = (byte)(pMsg.First() >> 4);
            pMsg.RemoveAt(0);
            m_totalLength = pMsg.First();
            pMsg.RemoveAt(0);
            if (pidPage > 0 || pid < 0xFE)
            {
                m_msg.Add(m_totalLength);
                m_totalLength++;
            }

            // Example on page 0: PID 0xC8 with length 5 and three data bytes gives the buffer
            // [0xC8, 5, d, d, d] of 5 bytes against an expected 7. A second section of two bytes
            // reaches 7.
            m_totalLength++; //Add CRC byte
            m_msg.AddRange(pMsg); //Add the rest of the data
        }

        internal bool IsComplete()
        {
            return m_total == m_current && m_msg.Count > 0 && m_msg.Count == m_totalLength;
        }

        /// <summary>
        /// Returns the live buffer, not a copy; the reparse consumes it.
        /// </summary>
        internal List<byte> GetMsg()
        {
            return m_msg;
        }

        internal void Append(List<byte> pMsg, byte pidPage)
        {
            var pid = pMsg.First();
            pMsg.RemoveAt(0);
            var current = (byte)(pMsg.First() & 0x0F);
            pMsg.RemoveAt(0);
            // After section 0, only section 1 is accepted; repeats and gaps are ignored.
            if (current != m_current + 1)
            {
                return;
            }
            m_current = current;
            var msgIndex = 0;
            // Page-1 buffers start with the 0xFF marker, so the PID sits at index 1.
            if (pidPage == 1) //PID page, hange 0xFF first
            {
                if (m_msg[msgIndex] != 0xFF)
                {
                    return;
                }
                msgIndex++;
            }
            if (pid != m_msg[msgIndex])
            {
                return;
            }
            if (pMsg.Any())
            {
                m_msg.AddRange(pMsg); //Add the rest of the data
            }
        }
    }
}
