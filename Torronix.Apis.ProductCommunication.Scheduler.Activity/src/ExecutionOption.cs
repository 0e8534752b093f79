namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    /// <summary>
    /// The order in which an agent controller runs the agents waiting for execution.
    /// </summary>
    internal enum ExecutionOption
    {
    }
}
