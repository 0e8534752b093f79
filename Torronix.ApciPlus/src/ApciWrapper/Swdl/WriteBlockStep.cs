/*
 * One step of a software download as WriteBlockProgress tracks it: its type and id, the work it
 * holds (bytes to write, or for a time step the milliseconds the unit needs), how much of that is
 * done, when it started and ended, the baud rate it ran at, and the messages, resends and retries
 * sent during it.
 */
namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class WriteBlockStep
    {
        public readonly ApciDef.StepType m_uchStepType;
        public readonly byte m_uchStepTypeId;

        private uint m_ulWorkTotal;
        private uint m_ulWorkDone;
        /// <summary>
        /// A time step's work is the time in milliseconds the unit is given for it, and its work
        /// done is the time elapsed since the step started, up to that total.
        /// </summary>
        private bool m_bTimeStep;
        private bool m_bStarted;
        private bool m_bEnded;
        private uint m_ulStartTime;
        private uint m_ulEndTime;
        private uint m_ulBaudrate;
        private uint m_ulNoOfMsgsSent;
        private uint m_ulNoOfMsgsResent;
        private byte m_uchRetry;

        public WriteBlockStep(ApciDef.StepType uchStepType, byte uchStepTypeId)
        {
            m_uchStepType = uchStepType;
            m_uchStepTypeId = uchStepTypeId;
        }

        public void IncrementWorkTotal(uint ulWork)
        {
            m_ulWorkTotal += ulWork;
        }

        /// <summary>
        /// Makes this a time step that the unit is given ulTime milliseconds for.
        /// </summary>
        public void SetTimeWork(uint ulTime)
        {
            m_bTimeStep = true;
            m_ulWorkTotal = ulTime;
        }

        public bool IsTimeStep()
        {
            return m_bTimeStep;
        }

        /// <summary>
        /// Work done never passes the total, so a unit that acknowledges more than was planned
        /// still ends at 100 percent.
        /// </summary>
        public void IncrementWorkDone(uint ulWork)
        {
            m_ulWorkDone = (m_ulWorkTotal - m_ulWorkDone > ulWork) ? m_ulWorkDone + ulWork : m_ulWorkTotal;
        }

        /// <summary>
        /// For a running time step, sets the work done to the time elapsed so far.
        /// </summary>
        public void UpdateWorkDone()
        {
            if (m_bTimeStep && m_bStarted && !m_bEnded)
            {
                var ulElapsed = GetElapsedTime();
                m_ulWorkDone = ulElapsed < m_ulWorkTotal ? ulElapsed : m_ulWorkTotal;
            }
        }

        public uint GetWorkDone()
        {
            return m_ulWorkDone;
        }

        public uint GetWorkTotal()
        {
            return m_ulWorkTotal;
        }

        public uint GetRemainingWork()
        {
            return m_ulWorkTotal - m_ulWorkDone;
        }

        public void Start(uint ulBaudrate)
        {
            m_ulStartTime = Helper.GetTickCount();
            m_bStarted = true;
            m_ulBaudrate = ulBaudrate;
        }

        public void End()
        {
            if (m_bStarted && !m_bEnded)
            {
                UpdateWorkDone();
                m_ulEndTime = Helper.GetTickCount();
                m_bEnded = true;
            }
        }

        /// <summary>
        /// Milliseconds from the start of the step to its end, or to now while it runs; 0 for a
        /// step that has not started.
        /// </summary>
        public uint GetElapsedTime()
        {
            if (!m_bStarted)
            {
                return 0;
            }

            return (m_bEnded ? m_ulEndTime : Helper.GetTickCount()) - m_ulStartTime;
        }

        public void SetBaudrate(uint ulBaudrate)
        {
            m_ulBaudrate = ulBaudrate;
        }

        public uint GetBaudrate()
        {
            return m_ulBaudrate;
        }

        public void MessageSent(bool bResent)
        {
            m_ulNoOfMsgsSent++;
            if (bResent)
            {
                m_ulNoOfMsgsResent++;
            }
        }

        public uint GetNoOfMsgsSent()
        {
            return m_ulNoOfMsgsSent;
        }

        public uint GetNoOfMsgsResent()
        {
            return m_ulNoOfMsgsResent;
        }

        public void Retry()
        {
            if (m_uchRetry < byte.MaxValue)
            {
                m_uchRetry++;
            }
        }

        public byte GetRetry()
        {
            return m_uchRetry;
        }
    }
}
