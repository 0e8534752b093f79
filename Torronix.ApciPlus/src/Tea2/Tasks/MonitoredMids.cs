/*
 * Which parameters are monitored in which MID, shared by all monitoring tasks: the driver monitors
 * one set of PIDs and PPIDs per MID, so every task adds its parameters to that set and removes them
 * when it stops. The registry also keeps when monitoring of a MID was last (re)started, since the
 * driver's sample times count from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Tea2.Tasks
{
    internal sealed class MonitoredMids
    {
        private readonly object syncObject = new object();
        private readonly Dictionary<byte, List<Tea2Parameter>> parametersByMid = new Dictionary<byte, List<Tea2Parameter>>();
        private readonly Dictionary<byte, DateTime> startTimes = new Dictionary<byte, DateTime>();

        public static MonitoredMids Instance { get; } = new MonitoredMids();

        private MonitoredMids()
        {
        }

        public void AddMidToMonitor(byte mid, IEnumerable<Tea2Parameter> parameters)
        {
            lock (syncObject)
            {
                if (!parametersByMid.ContainsKey(mid))
                {
                    parametersByMid.Add(mid, new List<Tea2Parameter>());
                }

                parametersByMid[mid].AddRange(parameters);
            }
        }

        /// <summary>
        /// The parameters to monitor in mid, each PID or PPID once.
        /// </summary>
        public IEnumerable<Tea2Parameter> ParametersToMonitor(byte mid)
        {
            lock (syncObject)
            {
                if (!parametersByMid.ContainsKey(mid))
                {
                    return Enumerable.Empty<Tea2Parameter>();
                }

                return parametersByMid[mid]
                    .GroupBy(p => p.ParameterBinding.PidStruct != null
                                      ? "PID" + p.ParameterBinding.PidStruct.sPIDNumber
                                      : "PPID" + p.ParameterBinding.PpidStruct?.sPPIDNumber)
                    .Select(g => g.First())
                    .ToList();
            }
        }

        /// <summary>
        /// Removes the given parameters (one occurrence each); a MID without parameters left is no
        /// longer monitored.
        /// </summary>
        public void RemoveMidParameters(byte mid, IEnumerable<Tea2Parameter> parameters)
        {
            lock (syncObject)
            {
                if (!parametersByMid.ContainsKey(mid))
                {
                    return;
                }

                foreach (Tea2Parameter parameter in parameters)
                {
                    parametersByMid[mid].Remove(parameter);
                }

                if (parametersByMid[mid].Count == 0)
                {
                    parametersByMid.Remove(mid);
                    startTimes.Remove(mid);
                }
            }
        }

        public bool Contains(byte mid)
        {
            lock (syncObject)
            {
                return parametersByMid.ContainsKey(mid);
            }
        }

        public void SetMostRecentStartTime(byte mid, DateTime startTime)
        {
            lock (syncObject)
            {
                startTimes[mid] = startTime;
            }
        }

        public DateTime GetMostRecentStartTime(byte mid)
        {
            lock (syncObject)
            {
                DateTime startTime;
                return startTimes.TryGetValue(mid, out startTime) ? startTime : DateTime.Now;
            }
        }
    }
}
