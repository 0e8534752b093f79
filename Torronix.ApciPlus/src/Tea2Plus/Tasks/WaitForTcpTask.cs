/*
 * Waits for the TCP connection to a DoIP entity, which the task before it sets up and hands over
 * with SetConnection. Without a connection by the time it runs, it fails.
 */
using System;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class WaitForTcpTask : Task
    {
        private IConnection connection;

        public WaitForTcpTask(int priority)
            : base(priority)
        {
            ProgressTracker = new BinaryProgressTracker();
        }

        public void SetConnection(IConnection connection)
        {
            this.connection = connection;
            WakeUp();
        }

        public override void Execute()
        {
            if (IsDone())
            {
                return;
            }

            if (connection == null)
            {
                Set(new InvalidOperationException("No TCP connection to the DoIP entity was set up."));
            }
            else
            {
                Set(TaskState.Completed);
            }
        }
    }
}
