namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Builds an activity agent for an activity tree.
    /// </summary>
    internal interface IActivityAgentBuilder
    {
        /// <summary>
        /// Sets the activity tree the agent runs.
        /// </summary>
        /// <param name="executionContext">The root node of the activity tree.</param>
        /// <returns>This builder.</returns>
        IActivityAgentBuilder WithExecutionContext(TreeNodeBase executionContext);

        /// <summary>
        /// Builds the agent.
        /// </summary>
        /// <returns>The agent for the activity tree set.</returns>
        IActivityAgent Build();
    }
}
