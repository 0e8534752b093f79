/*
 * Declares handler shapes for DoIP entity request completion and progress, plus flags that choose
 * entity status, power mode, both (3) or None.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest
{
    using System;

    internal delegate void DoipEntityRequestAsyncCompletedEvent(object sender, DoipEntityRequestAsyncCompletedEventArgs args);
    internal delegate void DoipEntityRequestProgressChangedEvent(object sender, DoipEntityRequestProgressChangedEventArgs args);

    [Flags]
    internal enum EntityRequestProperty
    {
        None = 0x0,
        EntityStatus = 0x1,
        PowerMode = 0x2
    }
}
