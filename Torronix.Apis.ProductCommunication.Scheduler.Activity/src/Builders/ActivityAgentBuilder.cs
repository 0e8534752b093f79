/*
 * Builds an ActivityAgent from the log given at construction and the activity tree passed to
 * WithExecutionContext. The tree sits in a mutable field, so Build uses whichever tree was set
 * last, and passes null if none was set.
 */
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Builders
{
    /// <summary>
    /// Builds an activity agent for the activity tree set last.
    /// </summary>
    internal sealed class ActivityAgentBuilder : IActivityAgentBuilder
    {
        private readonly ILog log;
        private TreeNodeBase executionContext;

        public ActivityAgentBuilder(ILog log)
        {
            this.log = log;
        }

        /// <inheritdoc/>
        public IActivityAgentBuilder WithExecutionContext(TreeNodeBase executionContext)
        {
            this.executionContext = executionContext;
            // Returns this builder so the calls chain, as in WithExecutionContext(tree).Build().
            return this;
        }

        /// <inheritdoc/>
        public IActivityAgent Build()
        {
            return new ActivityAgent(executionContext, log);
        }
    }
}
