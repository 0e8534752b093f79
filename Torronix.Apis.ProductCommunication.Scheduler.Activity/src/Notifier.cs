using System.Threading.Tasks;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    /// <summary>
    /// This class is used to notify another thread, in cancel request situation, to release activity/communication semaphors and continue processing.
    /// </summary>
    public class Notifier
    {
        /// <summary>
        /// The task is created cold and never starts by itself, so awaiting it blocks until Notify
        /// starts it.
        /// </summary>
        private readonly Task task = new Task(Execute);

        /// <summary>
        /// Using the task propery of .Net, gives us the posibility to await.
        /// In cancelling a request, when the ongoing step/activity in ActivityExecuter is complete, the ActivityExecuter will call the Notify() method.
        /// </summary>
        public void Notify()
        {
            // Task.Start throws if the task has already been started, so Notify can be called only
            // once per instance.
            task.Start();
        }

        /// <summary>
        /// This method is used by ActivityExecuter to indicate wether the slave has been informed about completion of its ongoing taask (e.g.RouteActivation request in ISO15765)
        /// if it has been completed, it cancels the execution and goes the stop communication path
        /// </summary>
        /// <returns></returns>
        public async Task Awaitable()
        {
            await task;
        }

        /// <summary>
        /// This method is used by ActivityExecuter to indicate wether the slave has been informed about completion of its ongoing taask (e.g.RouteActivation request in ISO15765)
        /// if it has been completed, it cancels the execution and goes the stop communication path
        /// </summary>
        /// <returns></returns>
        public async Task Awaitable(int timeoutMilliseconds)
        {
            // Task.WaitAll with a timeout returns false when the time runs out instead of
            // throwing. The catch therefore only turns an exception from the waited task into a
            // TimeoutException.
            var notifyTask = new[] { task };
            bool completed;
            try
            {
                completed = Task.WaitAll(notifyTask, timeoutMilliseconds);
            }
            catch
            {
                throw new System.TimeoutException("Timeout expired!");
            }

            if (!completed)
            {
                throw new System.TimeoutException("Timeout expired!");
            }

            // Yielding makes the method complete asynchronously after the synchronous wait.
            await Task.Yield();
        }

        private static void Execute()
        {
        }
    }
}
