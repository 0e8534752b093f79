namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Queues activity agents and runs them as the channel allows.
    /// </summary>
    internal interface IActivityAgentController
    {
        /// <summary>
        /// Adds an agent to the queue; it starts once the controller is activated.
        /// </summary>
        /// <param name="activityAgent">The agent to run.</param>
        void EnqueueForExecution(IActivityAgent activityAgent);

        /// <summary>
        /// Starts running the queued agents.
        /// </summary>
        void Activate();

        /// <summary>
        /// Stops starting queued agents.
        /// </summary>
        void Cancel();
    }
}
