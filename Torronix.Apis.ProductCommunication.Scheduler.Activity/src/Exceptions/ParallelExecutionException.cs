using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions
{
    /// <summary>
    /// An exception to be thrown when the Scheduler fails during a parallel type activity execution (e. g. <see cref="TreeNode{T}.DoExecuteVbfParallel"/>).
    /// </summary>
    public class ParallelExecutionException : Exception
    {
        /// <summary>
        /// The exceptions that were thrown during parallel execution. <br />
        /// This collection type is consistent with the return type from <see cref="System.Threading.Tasks.Task.WhenAll"/>.
        /// </summary>
        public List<Exception> Exceptions { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParallelExecutionException"/> class with the specified exceptions.
        /// </summary>
        /// <param name="exceptions">The exceptions that were thrown during parallel execution. <br />
        /// This collection type is consistent with the return type from <see cref="System.Threading.Tasks.Task.WhenAll"/>.</param>
        public ParallelExecutionException(List<Exception> exceptions) : base("Error(s) occured during parallel execution.")
        {
            // A null list is rejected, so ToString can always enumerate Exceptions; an empty list
            // is accepted.
            Exceptions = exceptions ?? throw new ArgumentNullException(nameof(exceptions));
        }

        /// <summary>
        /// Returns a string representation of the base exception as well as the concatenated message content of all <see cref="Exceptions"/>.
        /// </summary>
        public override string ToString()
        {
            // Order is own message, then every inner exception in full, then the base text with
            // this exception's stack, each part on its own line.
            return $"{Message}\n{String.Join(", ", Exceptions.Select(exception => exception.ToString()))}\n{base.ToString()}";
        }
    }
}
