/*
 * Controls injection of communication errors into outgoing traffic. A switch enables it,
 * ErrorInjectionType picks the mode, InjectAfterIndex picks the first affected message counting
 * from the next one transmitted, and NumberOfInjections bounds the two count modes.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// How to pick messages from error eject list
    /// </summary>
    public enum ErrorInjectionType
    {
        Skip,   // skip message
        Break,  // delay 
        SkipCount, // Skip a certain number of messages
        BreakCount // Break a certain number of messages before interrupting
    }

    /// <summary>
    /// For example, with InjectAfterIndex 0 and NumberOfInjections 3 under SkipCount, the next
    /// message transmitted and the two after it are the three affected.
    /// </summary>
    public interface IErrorInjectable
    {
        /// <summary>
        /// Enable injection of communication errors
        /// </summary>
        bool EnableErrorInjection { get; set; }

        /// <summary>
        /// Injection type
        /// </summary>
        ErrorInjectionType ErrorInjectionType { get; set; }

        /// <summary>
        ///  Set index, from where the error injection shall begin.
        ///  Index = 0 means the index of the next Can Frame/Tp message to be transmitted.
        /// </summary>
        int InjectAfterIndex { get; set; }

        /// <summary>
        /// Number of messages to inject, if the Skip/Break Counter is used.
        /// </summary>
        int NumberOfInjections { get; set; }
    }
}
