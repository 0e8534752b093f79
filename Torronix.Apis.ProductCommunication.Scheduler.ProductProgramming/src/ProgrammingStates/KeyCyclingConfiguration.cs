namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>Configuration for key cycling delay.</summary>
    internal static class KeyCyclingConfiguration
    {
#pragma warning disable SA1623 // Property summary documentation should match accessors
        /// <summary>Gets or sets key cycling delay after KeyCyclingState in ms.</summary>
        /// <value>Key cycling delay.</value>
#pragma warning restore SA1623
        public static int KeyCyclingDelay { get; set; } = 15000;
    }
}
