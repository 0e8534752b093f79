/*
 * Holds the latest raw bytes and receive tick for one PID or PPID, and converts those bytes on
 * request through PidHandler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers;

namespace Torronix.ApciPlus.ApciWrapper.Monitoring
{
    internal class CPidMonitor
    {
        readonly byte m_pid;
        readonly byte m_page;
        byte[] m_data;
        /// <summary>
        /// Back-dated by MAX_TIME so that a PID with no data fails CMidMonitor's validity check.
        /// </summary>
        uint m_time = Helper.GetTickCount() - CMonitor.MAX_TIME;

        internal CPidMonitor(byte page,byte pid)
        {
            m_page = page;
            m_pid = pid;
        }

        internal uint GetTime()
        {
            return m_time;
        }

        internal bool GetValue(byte page,byte pid,ConversionDefinition conversionDef,double[] pdValue,StringBuilder sValue)
        {
            // Rejects a request whose page or PID differs from the ones this monitor was created
            // for.
            if (pid != m_pid || page != m_page)
            {
                return false;
            }
            if (m_data == null)
            {
                return false;
            }
            return PidHandler.GetValueAccordingToFormat(conversionDef,pdValue,sValue,m_data) == ApciDef.ReturnCode.OK;
        }

        internal void SetData(List<byte> pMsg)
        {
            // The timestamp updates even for an empty record; the earlier bytes are then kept.
            m_time = Helper.GetTickCount();
            if (pMsg.Any())
            {
                m_data = pMsg.ToArray();
            }
        }
    }
}
