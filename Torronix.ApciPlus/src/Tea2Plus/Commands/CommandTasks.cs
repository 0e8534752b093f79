/*
 * What the Tea2Plus commands share: the ISO 14229 application layer and the tester address of
 * their connection, and running a task to its end on the calling thread, where a failed task
 * throws the exception it failed with; while it runs, its progress and the items it has ready can
 * be reported every quarter of a second; and reading one data identifier of a node.
 */
using System;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    internal static class CommandTasks
    {
        public static IConnection Require(IConnection connection, object command)
        {
            if (connection == null)
            {
                throw new InvalidOperationException($"{command.GetType().Name} has no connection.");
            }

            return connection;
        }

        public static IDiagnosticServices GetAppLayer(IConnection connection)
        {
            return CommunicationBroker.Instance.GetIso14229Internal(connection);
        }

        public static ushort GetTesterAddress(IConnection connection)
        {
            return ConnectionToAddress<TesterAddress>.Instance.Get(connection);
        }

        private const int ProgressIntervalMs = 250;

        /// <summary>
        /// Reads one data identifier of node ta and gives its data (the answer without the
        /// identifier); an answer for another identifier throws DidDataException.
        /// </summary>
        public static byte[] ReadDataByIdentifier(IDiagnosticServices appLayer, ushort sa, ushort ta, ushort identifier, int priority)
        {
            var task = new ReadDataByIdentifierTask(appLayer, sa, ta, TAType.Physical, new[] { identifier }, priority);
            Run(task);
            byte[] dataRecord = task.SinglePositiveConfirm?.DataRecord;
            if (dataRecord == null || dataRecord.Length < 2)
            {
                throw new DidDataException(identifier, dataRecord, 0, "No identifier in response when requesting");
            }

            ushort answered = (ushort)((dataRecord[0] << 8) | dataRecord[1]);
            if (answered != identifier)
            {
                throw new DidDataException(identifier, dataRecord, 0, $"Unexpected response DID {answered} when requesting");
            }

            return dataRecord.Skip(2).ToArray();
        }

        /// <summary>
        /// Runs task to its end; a failed task throws its exception.
        /// </summary>
        public static void Run(ITask task)
        {
            Run(task, null);
        }

        /// <summary>
        /// Runs task to its end, handing its progress in percent and the items it pops to report
        /// meanwhile and once at the end; a failed task throws its exception.
        /// </summary>
        public static void Run(ITask task, Action<int, object> report)
        {
            using (var done = new ManualResetEvent(false))
            {
                Thread reporter = null;
                if (report != null)
                {
                    reporter = new Thread(() =>
                    {
                        while (!done.WaitOne(ProgressIntervalMs))
                        {
                            report(task.GetProgress().Percentage, task.PopProgressItems());
                        }
                    })
                    { IsBackground = true, Name = task.GetType().Name + " progress" };
                    reporter.Start();
                }

                try
                {
                    using (var driver = new TaskDriver(task))
                    {
                        driver.Execute();
                    }
                }
                finally
                {
                    done.Set();
                    reporter?.Join();
                }
            }

            report?.Invoke(task.GetProgress().Percentage, task.PopProgressItems());

            if (task.State == TaskState.Failed)
            {
                throw TaskBase.FindException(task) ?? new Exception($"{task.GetType().Name} failed.");
            }
        }
    }
}
