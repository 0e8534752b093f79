namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Action sent with parameter control. ShortTermAdjustment overrides the output until control
    /// is handed back with ReturnControlToNode.
    /// </summary>
    public enum ControlAction
    {
        /// <summary>
        /// Hands back control to the ECU
        /// </summary>
        ReturnControlToNode,

        /// <summary>
        /// Resets the output back to its default value
        /// </summary>
        ResetToDefault,

        /// <summary>
        /// Freezes the current state of the input/output to its current value.
        /// </summary>
        FreezeCurrentState,

        /// <summary>
        /// Changes the value of the input/output to a role that the node is not normally designed for.
        /// </summary>
        ShortTermAdjustment
    }
}
