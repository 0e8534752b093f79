/*
 * Runs the work of a command's ExecuteAsync on a thread of its own and hands the result, or the
 * exception the work threw, to the command's completion report. Only one execution of a command
 * runs at a time. Cancel asks the running execution to stop: the work checks IsCancelRequested
 * between its steps, and the completion report then says Cancelled.
 */
using System;
using System.Threading;

namespace Torronix.ApciPlus.Architecture.Commands
{
    internal sealed class CommandThread
    {
        /// <summary>
        /// The lowest priority, which every command starts with (see ICommand.Priority).
        /// </summary>
        internal const int LowestPriority = 0x7;

        private readonly object sync = new object();
        private readonly string name;
        private Thread worker;
        private volatile bool cancelRequested;

        public CommandThread(string name)
        {
            this.name = name;
        }

        public bool IsCancelRequested => cancelRequested;

        public void Cancel()
        {
            cancelRequested = true;
        }

        /// <summary>
        /// Starts work and, when it ends, calls completed with its result, the exception it threw
        /// (or null) and whether it was cancelled.
        /// </summary>
        public void Start<TResult>(Func<TResult> work, Action<TResult, Exception, bool> completed)
        {
            lock (sync)
            {
                if (worker != null && worker.IsAlive)
                {
                    throw new InvalidOperationException($"{name} is running already.");
                }

                cancelRequested = false;
                worker = new Thread(() =>
                {
                    TResult result = default(TResult);
                    Exception error = null;
                    try
                    {
                        result = work();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }

                    completed(result, error, cancelRequested);
                })
                {
                    IsBackground = true,
                    Name = name
                };
                worker.Start();
            }
        }
    }
}
