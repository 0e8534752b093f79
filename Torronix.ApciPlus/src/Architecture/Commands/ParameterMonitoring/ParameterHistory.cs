/*
 * Records the samples read over time for one monitored parameter and decides which of them count
 * as changes to report. Each AddSample overload builds a MonitorSample under one lock and updates
 * the last good sample for successful reads. It appends to the change list only when the value or
 * error differs from the last entry, or when every sample must be reported. The constructor flags
 * decide whether the list grows into a full history or is cleared so it keeps just the newest
 * change. DateTime overloads turn timestamps into millisecond offsets from the first timestamp
 * seen, while UInt64 overloads take offsets as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring
{
    public class ParameterHistory: IParameterHistory, IEnumerable<MonitorSample>
    {

        /// <summary>
        /// When true, every sample is appended even if it repeats the last value or error message.
        /// </summary>
        private readonly bool alwaysReportProgress;
        /// <summary>
        /// When false, each recorded change first clears the list, so the list never holds more
        /// than one sample.
        /// </summary>
        private readonly bool reportCompleteHistoryOnCompletion;
        /// <summary>
        /// Guards the change list, the most recent good sample and the start time inside the
        /// AddSample overloads.
        /// </summary>
        private readonly Object syncObject = new Object();

        /// <summary>
        /// Time of the first DateTime sample; later DateTime samples are measured from it. It stays
        /// at the default DateTime until such a sample arrives, which is also what GetStartTime
        /// returns until then.
        /// </summary>
        private DateTime startTime;
        private Boolean startTimeSet = false;
        /// <summary>
        /// Last successful read, updated on every value sample even when that sample is not
        /// recorded as a change.
        /// </summary>
        private MonitorSample mostRecentOkSample;
        private readonly List<MonitorSample> changedValues = new List<MonitorSample>();

        internal ParameterHistory(IParameter parameter, 
            Boolean alwaysReportProgress,
            Boolean reportCompleteHistoryOnCompletion)
        {
            this.alwaysReportProgress = alwaysReportProgress;
            this.reportCompleteHistoryOnCompletion = reportCompleteHistoryOnCompletion;

            this.Parameter = parameter;
        }

        public MonitorSample this[Int32 index]
        {
            get
            {
                return changedValues[index];
            }
        }

        public Int32 Count
        {
            get
            {
                return changedValues.Count;
            }
        }

        public IParameter Parameter { get; private set; }

        public List<MonitorSample> ChangedValues
        {
            get { return changedValues; }
        }

        /// <summary>
        /// Enumerable.Last throws InvalidOperationException when no sample has been recorded yet.
        /// </summary>
        public MonitorSample LatestChange
        {
            get {
                lock (syncObject)
                {
                    return this.changedValues.Last();
                }
            }
        }

        public MonitorSample MostRecentOkSample 
        {
            get
            {
                lock (syncObject)
                {
                    return mostRecentOkSample;
                }
            }

            private set
            {
                // The setter is called from inside AddSample's lock; taking the same lock again on
                // that thread does not block because Monitor locks are re-entrant.
                lock (syncObject)
                {
                    mostRecentOkSample = value;
                }
            }
        }

        #region IParameterHistory Members

        public DateTime GetStartTime()
        {
            return this.startTime;
        }

        //IValueRecord is used for successful reads
        internal Boolean AddSample(IValueRecord value, DateTime timeStamp)
        {
            lock (syncObject)
            {
                // Must run before the offset is computed, so the very first sample gets offset 0.
                // Example: if the first sample arrives at time T, one arriving 1.25 s later gets
                // offset 1250. A timestamp more than half a millisecond before the start gives a
                // negative difference, which Convert.ToUInt64 rejects with OverflowException.
                SetStartTime(timeStamp);
                MonitorSample sample = new MonitorSample(value, Convert.ToUInt64(timeStamp.Subtract(startTime).TotalMilliseconds));
                MostRecentOkSample = sample;
                // A value is recorded when all samples are reported, when the list is empty, when
                // the last entry has no Value, or when Equals says the new value differs. A
                // repeated equal value returns false and only refreshes MostRecentOkSample.
                if (alwaysReportProgress || 
                    changedValues.Count == 0 ||
                    changedValues.Last().Value == null ||
                    !changedValues.Last().Value.Equals(value)
                   )
                {
                    // Without a complete history the list is emptied first, so after this step it
                    // holds just the new sample.
                    if (!reportCompleteHistoryOnCompletion)
                    {
                        changedValues.Clear();
                    }
                    changedValues.Add(sample);
                    return true;
                }
                return false;
            }
        }

        //IValueRecord is used for successful reads
        internal Boolean AddSample(IValueRecord value, UInt64 timeStamp)
        {
            lock (syncObject)
            {
                // The timestamp is used directly as the offset; this overload never reads or sets
                // startTime.
                MonitorSample sample = new MonitorSample(value, timeStamp);
                MostRecentOkSample = sample;
                if (alwaysReportProgress ||
                    changedValues.Count == 0 ||
                    changedValues.Last().Value == null ||
                    !changedValues.Last().Value.Equals(value)
                   )
                {
                    if (!reportCompleteHistoryOnCompletion)
                    {
                        changedValues.Clear();
                    }
                    changedValues.Add(sample);
                    return true;
                }
                return false;
            }
        }

        //Exception is used to store unsuccessful reads (exceptions)
        internal Boolean AddSample(Exception ex, DateTime timeStamp)
        {
            lock (syncObject)
            {
                // Errors are compared by message text only. A new error with the same message as
                // the last entry is dropped and false is returned. Once the last entry has no
                // Error, the same message is recorded again.
                if (alwaysReportProgress ||
                    changedValues.Count == 0 ||
                    changedValues.Last().Error == null ||
                    !changedValues.Last().Error.Message.Equals(ex.Message)
                   )
                {

                    // The start time is set only when the error is actually recorded, so a dropped
                    // duplicate never fixes it. Error samples never change MostRecentOkSample.
                    SetStartTime(timeStamp);
                    if (!reportCompleteHistoryOnCompletion)
                    {
                        changedValues.Clear();
                    }
                    changedValues.Add(new MonitorSample(ex, Convert.ToUInt64(timeStamp.Subtract(startTime).TotalMilliseconds)));
                    return true;
                }
                return false;
            }
        }

        //Exception is used to store unsuccessful reads (exceptions)
        internal Boolean AddSample(Exception ex, UInt64 timeStamp)
        {
            lock (syncObject)
            {
                if (alwaysReportProgress ||
                    changedValues.Count == 0 ||
                    changedValues.Last().Error == null ||
                    !changedValues.Last().Error.Message.Equals(ex.Message)
                   )
                {
                    if (!reportCompleteHistoryOnCompletion)
                    {
                        changedValues.Clear();
                    }
                    changedValues.Add(new MonitorSample(ex, timeStamp));
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Only the first call has an effect; later timestamps never move the start time.
        /// </summary>
        internal void SetStartTime(DateTime timeStamp)
        {
            if (!startTimeSet)
            {
                startTime = timeStamp;
                startTimeSet = true;
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Iterates the same list that ChangedValues returns, in the order samples were added.
        /// </summary>
        public IEnumerator<MonitorSample> GetEnumerator()
        {
            return changedValues.GetEnumerator();
        }

        #endregion

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
