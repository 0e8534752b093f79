/*
 * Wraps a Semaphore so that each wait outcome and each release is written to a shared debug log
 * under a name the caller supplies. Results and exceptions pass through unchanged. Waits return
 * the wrapped semaphore's result, and releases return its prior count. Close closes the wrapped
 * semaphore itself, so the wrapper must be its last user.
 */
using System;
using System.Threading;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Wrapper class for Semaphore.
    /// When class-methods are called then the log will show the values.
    /// </summary>
    /// <seealso cref="Semaphore" />
    public class LoggingSemaphore
    {
        private readonly Semaphore wrappedSemaphore;
        private readonly string name;
        /// <summary>
        /// All instances share one log, so the name field is the only thing that tells entries from
        /// different semaphores apart.
        /// </summary>
        static readonly DoubleLog log = new DoubleLog("LoggingSemaphore");

        public LoggingSemaphore(Semaphore wrappedSemaphore, string localName)
        {
            this.wrappedSemaphore = wrappedSemaphore;
            this.name = localName;
        }

        public bool WaitOne(int timeout)
        {
            // Forwards with exitContext set to false, so both overloads behave the same.
            return WaitOne(timeout, false);
        }

        /// <summary>
        /// Blocks the current thread until the current WaitHandle receives a signal, using a 32-bit signed integer to specify the timeout.
        /// </summary>
        /// <param name="timeout">The number of milliseconds to wait, or Timeout.Infinite (-1) to wait indefinitely.</param>
        /// <param name="exitContext">Not used.</param>
        /// <returns>true if the current instance receives a signal; otherwise, false.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">The timeout is negative and is not equal to Timeout.Infinite (-1)</exception>
        public bool WaitOne(int timeout, bool exitContext)
        {
            bool result = this.wrappedSemaphore.WaitOne(timeout);
            // Both outcomes are logged, so a timeout appears in the debug log with the semaphore
            // name instead of passing silently.
            if (result)
            {
                log.Private.Debug($"Aquired the semaphore: {this.name}");
                return result;
            }
            log.Private.Debug($"Timed out waiting for semaphore: {this.name}");
            return result;
        }

        /// <summary>
        /// Exits the semaphore and returns the previous count.
        /// </summary>
        /// <returns>Previous count</returns>
        public int Release()
        {
            try
            {
                // Semaphore.Release returns the count from before this release, and that is the
                // value logged and returned.
                int returnValue = this.wrappedSemaphore.Release();

                log.Private.Debug($"Released Semaphore {this.name}, Current Count: {returnValue}");

                return returnValue;
            }
            catch (Exception e)
            {
                log.Private.Debug($"Exception on Release semaphore {this.name}: {e.Message}");
                // A plain throw rethrows the original exception with its stack trace, so callers
                // see the same failure they would see without the wrapper.
                throw;
            }
        }

        /// <summary>
        /// Closes the current WaitHandle and releases any resources.
        /// </summary>
        public void Close()
        {
            this.wrappedSemaphore.Close();
        }
    }
}
