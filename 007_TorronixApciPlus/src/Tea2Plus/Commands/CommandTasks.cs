/*
 * What the Tea2Plus commands share: the ISO 14229 application layer and the tester address of
 * their connection, and running a task to its end on the calling thread, where a failed task
 * throws the exception it failed with.
 */
using System;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Tea2Plus.Tasks;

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

        /// <summary>
        /// Runs task to its end; a failed task throws its exception.
        /// </summary>
        public static void Run(ITask task)
        {
            using (var driver = new TaskDriver(task))
            {
                driver.Execute();
            }

            if (task.State == TaskState.Failed)
            {
                throw TaskBase.FindException(task) ?? new Exception($"{task.GetType().Name} failed.");
            }
        }
    }
}
