/*
 * Defines the disposable unit of work run through Execute. Its outcome is read from State, IsDone,
 * Exception and the progress members. Timing data enters through Clock, the Add overloads and the
 * settable TimeMonitor, and WakeUpFcn holds the callback through which a waiting task is resumed.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System;
    using Torronix.ApciPlus.Utilities;

    internal interface ITask : IDisposable
    {
        /// <summary>
        /// Execute task, until done, failed or waiting for an asynchronous event to occur.
        /// </summary>
        /// <exception cref="System.StackOverflowException">
        /// Throw if inc priority > dec priority. This causes cyclic execution and unexpected stack overflows.
        /// </exception>
        /// <remarks>
        /// Only a composite can call this directly, since it has control over the arguments.
        /// </remarks>
        void Execute();

        TaskState State { get; }

        Progress GetProgress();
        System.Object PopProgressItems();

        Exception Exception { get; }

        ITimeMonitor TimeMonitor { get; set; }

        int Priority { get; set; }

        bool IsDone();

        /// <summary>
        /// Overload of ToString that takes a nesting depth, alongside the inherited parameterless
        /// ToString.
        /// </summary>
        string ToString(int nestingLevel);

        WakeUpDelegate WakeUpFcn { get; set; }

        /// <summary>
        /// Clocks the point in the sequence of the function this task is executing.
        /// </summary>
        /// <param name="point">which point in the sequence we have reached</param>
        /// <comments> set by ExecutionTime object </comments>
        void Clock(int point);

        /// <summary>
        /// Add execution time and put entry in trace statement
        /// </summary>
        /// <param name="duration">millisec</param>
        /// <param name="start">millisec</param>
        /// <param name="end">millisec</param>
        /// <comments> Used by stopwatch only </comments>
        void Add(int duration, int start, int end);

        /// <summary>
        /// Third Add overload: the int overload above takes millisecond values, while this one
        /// takes a whole Measurement.
        /// </summary>
        void Add(Measurement measurement);
    }
}
