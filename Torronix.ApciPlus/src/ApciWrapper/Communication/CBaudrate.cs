/*
 * Tracks and switches the serial baud rate through a Port. The current and default rates are
 * static, so all instances and the static helpers share them. Creating an instance registers it
 * with the port, and ResetToDefault unregisters it. Set runs a rate-change sequence that includes
 * the unit addressed by the MID byte, while SetClient changes only the local port. Both do nothing
 * when the rate is already current; otherwise they record the new rate and wait the configured
 * delay, reporting progress while waiting.
 */
using System.Threading;
using Torronix.ApciPlus.ApciWrapper.Swdl;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    internal class CBaudrate
    {
        public const int APCI_BAUDRATE_9600 =   9600;
        public const int APCI_BAUDRATE_14400 = 14400;
        public const int APCI_BAUDRATE_19200 = 19200;
        public const int APCI_BAUDRATE_38400 = 38400;
        public const int APCI_BAUDRATE_57600 = 57600;
        public const int APCI_BAUDRATE_115200 = 115200;

        byte m_uchMID;
        uint m_ulDelay;

        ApciDef.ComProps m_comStruct;

        Port m_pPort;

        WriteBlockProgress m_pProgress;

        /// <summary>
        /// Static and shared process-wide. Set, SetClient and SetDefaultBaudrate change it only
        /// after the port reports OK.
        /// </summary>
        static uint s_ulCurrentBaudrate = APCI_BAUDRATE_9600;
        static uint s_ulDefaultBaudrate = APCI_BAUDRATE_9600;

        public CBaudrate(byte uchMID,uint ulDelay,ApciDef.ComProps comStruct,Port port,WriteBlockProgress pProgress)
        {
            m_uchMID = uchMID;
            m_ulDelay = ulDelay;
            m_comStruct = comStruct;
            m_pPort = port;
            m_pProgress = pProgress;
            m_pPort.SetBaudrateObject(this);
        }

        /// <summary>
        /// First tries the full sequence back to the default rate. If that fails, it switches only
        /// the local port back, so at least this side returns to the default. The port is
        /// unregistered whether or not either step worked.
        /// </summary>
        public void ResetToDefault()
        {
            if (Reset() != ApciDef.ReturnCode.OK)
            {
                ResetClient();
            }
            m_pPort.SetBaudrateObject(null);
        }

        /// <summary>
        /// Accepts only the six listed rates; for example 28800 returns false.
        /// </summary>
        internal static bool IsValidBaudrate(uint ulBaudrate)
        {
            switch (ulBaudrate)
            {
                case APCI_BAUDRATE_9600:
                case APCI_BAUDRATE_14400:
                case APCI_BAUDRATE_19200:
                case APCI_BAUDRATE_38400:
                case APCI_BAUDRATE_57600:
                case APCI_BAUDRATE_115200:
                    return true;
                default:
                    return false;
            }
        }

        public static uint GetCurrentBaudrate()
        {
            return s_ulCurrentBaudrate;
        }

        public static uint GetDefaultBaudrate()
        {
            return s_ulDefaultBaudrate;
        }

        /// <summary>
        /// When the port change fails, both static rates stay as they were; on success the default
        /// and current rates both become the new rate.
        /// </summary>
        public static ApciDef.ReturnCode SetDefaultBaudrate(Port port, uint ulBaudrate)
        {
            var retVal = port.ChangeBaudRate(ulBaudrate);
            if (retVal != ApciDef.ReturnCode.OK)
            {
                return retVal;
            }

            s_ulCurrentBaudrate = ulBaudrate;
            s_ulDefaultBaudrate = ulBaudrate;

            return retVal;
        }

        /// <summary>
        /// Example: with the current rate 9600, Set(38400) runs the sequence; if it returns OK, the
        /// current rate becomes 38400 and Delay runs; on failure nothing is updated and no delay
        /// happens.
        /// </summary>
        public ApciDef.ReturnCode Set(uint ulBaudrate)
        {
            if (ulBaudrate != s_ulCurrentBaudrate)
            {
                ApciDef.ReturnCode retVal = SetBaudrateSequence(ulBaudrate);
                if (retVal != ApciDef.ReturnCode.OK)
                {
                    return retVal;
                }
                s_ulCurrentBaudrate = ulBaudrate;
                Delay();
            }
            return ApciDef.ReturnCode.OK;
        }

        public ApciDef.ReturnCode Reset()
        {
            return Set(s_ulDefaultBaudrate);
        }

        public ApciDef.ReturnCode SetClient(uint ulBaudrate)
        {
            if (ulBaudrate != s_ulCurrentBaudrate)
            {
                // The progress object is told the new rate before the local port actually
                // switches.
                if (m_pProgress.IsActive())
                {
                    m_pProgress.SetBaudrate(ulBaudrate);
                }
                ApciDef.ReturnCode retVal = m_pPort.ChangeBaudRate(ulBaudrate);
                if (retVal != ApciDef.ReturnCode.OK)
                {
                    return retVal;
                }
                s_ulCurrentBaudrate = ulBaudrate;
                Delay();
            }
            return ApciDef.ReturnCode.OK;
        }

        public ApciDef.ReturnCode ResetClient()
        {
            return SetClient(s_ulDefaultBaudrate);
        }

        /// <summary>
        /// With progress and time steps both active, the wait is cut into 200 ms slices, with one
        /// UpdateWorkDone after each. Example: m_ulDelay 450 sleeps 200, 200 and then 50, giving
        /// three updates. A delay of 0 neither sleeps nor updates.
        /// </summary>
        void Delay()
        {
            if (m_pProgress.IsActive() && m_pProgress.IsTimeStepActive())
            {
                var ulSleepTime = 200u;
                var ulMsRemaining = m_ulDelay;
                while (ulMsRemaining > 0)
                {
                    if (ulMsRemaining < ulSleepTime)
                    {
                        ulSleepTime = ulMsRemaining;
                    }
                    Thread.Sleep((int)ulSleepTime);
                    ulMsRemaining -= ulSleepTime;
                    m_pProgress.UpdateWorkDone();
                }
            }
            else
            {
                Thread.Sleep((int)m_ulDelay);
            }
        }

        ApciDef.ReturnCode SetBaudrateSequence(uint ulBaudrate)
        {
            return m_pPort.SetBaudrateSequence(m_comStruct, m_uchMID, ulBaudrate);
        }
    }
}
