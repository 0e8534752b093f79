/*
 * Defines the Iso14229 protocol as one shared object that carries only a name and a description.
 * Iso14229Settings hands it out as its adapter protocol.
 */
namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    /// <summary>
    /// Iso14229 Protocol class.
    /// Invalid by itself. Use connection to find an application layer.
    /// </summary>
    public sealed class Iso14229 : IProtocol
    {
        private Iso14229() { }
        /// <summary>
        /// Created once when the type initializes; together with the private constructor, this
        /// means Protocol always returns this same object.
        /// </summary>
        private static Iso14229 instance = new Iso14229();

        /// <summary>
        /// Get the singleton instance.
        /// </summary>
        public static IProtocol Protocol { get { return instance; }}

        #region Implementation of IProtocol

        /// <summary>
        /// Name of the protocol.
        /// </summary>
        public string Name {get { return "Iso 14229"; }}

        /// <summary>
        /// Short description
        /// </summary>
        public string Description {get { return "Iso 14229 Application layer."; }}

        #endregion
    }
}
