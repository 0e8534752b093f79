/*
 * Declares the handler shapes for vehicle mode request completion and progress, each taking a
 * sender and its args.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    using Torronix.ApciPlus.Tea2Plus.Commands.VehicleModeRequest;

    public delegate void VehicleModeRequestAsyncCompletedEvent(object sender, VehicleModeRequestAsyncCompletedArgs args);
    public delegate void VehicleModeRequestProgressChangedEvent(object sender, VehicleModeRequestProgressChangedArgs args);
}
