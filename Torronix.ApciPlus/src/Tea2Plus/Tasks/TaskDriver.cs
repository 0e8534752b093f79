/*
 * Runs one task to its end on the calling thread: executes it, and whenever it waits (Busy) for
 * something such as an answer or a timer, sleeps until the task wakes it up, then executes it
 * again. With monitoring set up, the time from start to end is recorded as a measurement.
 */
using System;
using System.Threading;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal sealed class TaskDriver : IDisposable
    {
        private const string MeasurementName = "Task driver, Execute";

        private readonly ITask task;
        private readonly AutoResetEvent wakeUp = new AutoResetEvent(false);
        private Monitoring monitoring;

        public TaskDriver(ITask task)
        {
            this.task = task;
            task.WakeUpFcn = WakeUp;
        }

        /// <summary>
        /// True when the owner sets up the monitoring itself (SetupMonitoring); otherwise the
        /// driver records nothing.
        /// </summary>
        public bool ManualMonitorSetup { get; set; }

        public void SetupMonitoring(Monitoring driverMonitoring)
        {
            monitoring = driverMonitoring;
        }

        /// <summary>
        /// Reserves a start point, an end point and a measurement for drivers in monitor.
        /// </summary>
        public static Monitoring AddMonitoring(ITimeMonitor monitor)
        {
            var result = new Monitoring(monitor, monitor.NoOfPoints, monitor.NoOfPoints + 1, monitor.NoOfMeasurements);
            monitor.Extend(2, 1);
            monitor.SetName(result.Measurement, MeasurementName, result.Start, result.End);
            return result;
        }

        public void Execute()
        {
            monitoring?.Clock(monitoring.Start);
            while (true)
            {
                TaskBase.ExecuteCatching(task);
                if (task.IsDone())
                {
                    break;
                }

                if (task.State == TaskState.Busy)
                {
                    wakeUp.WaitOne();
                }
            }

            if (monitoring != null)
            {
                monitoring.Clock(monitoring.End);
                monitoring.Add();
            }
        }

        private void WakeUp()
        {
            wakeUp.Set();
        }

        public void Dispose()
        {
            task.WakeUpFcn = null;
            wakeUp.Dispose();
        }

        /// <summary>
        /// The points and the measurement a driver records in a time monitor.
        /// </summary>
        internal sealed class Monitoring
        {
            private readonly ITimeMonitor monitor;

            public Monitoring(ITimeMonitor monitor, int start, int end, int measurement)
            {
                this.monitor = monitor;
                Start = start;
                End = end;
                Measurement = measurement;
            }

            public int Start { get; }

            public int End { get; }

            public int Measurement { get; }

            public void Clock(int point)
            {
                if (monitor.IsOn)
                {
                    monitor.Clock(point);
                }
            }

            public void Add()
            {
                if (monitor.IsOn)
                {
                    monitor.Add(Measurement, Start, End);
                }
            }
        }
    }
}
