using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Base of all commands. Priority defaults to 0x7, the lowest, and is only a hint, because the
    /// underlying message may require a different priority byte. CancelAsync only affects
    /// executions started with ExecuteAsync.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Cancels the execution asynchronously.
        /// </summary>
        void CancelAsync();

        /// <summary>
        /// The priority that the diagnostic message associated with this service should have.
        /// Default is 0x7 (lowest priority)
        /// 
        /// Note: Changing the priority won't necessarily cause the actual diagnostic message to use the prio
        ///       since the underlying implementation may have special requirements on the pri byte.
        ///       This is just a guideline that the underlying programmer can use if he/she needs it.
        /// </summary>
        int Priority { get; set; }
    }
}
