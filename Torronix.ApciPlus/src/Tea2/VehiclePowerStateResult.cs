/*
 * Carries the raw communication status and an optional no-DSR reason from a power-state query, and
 * exposes the two DSR bytes. It turns itself into a VehiclePowerState either on demand through
 * PowerState or by storing one on a vehicle through Fill.
 */
using static Torronix.ApciPlus.ApciWrapper.ApciDef;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Tea2
{
    public class VehiclePowerStateResult : IVehiclePowerStateResult
    {
        private ComStatus communicationStatus;

        public VehiclePowerStateResult(ComStatus status) : this(status, null)
        {

        }

        public VehiclePowerStateResult(ComStatus status, ReasonForNoDsr reason)
        {
            communicationStatus = status;
            Reason = reason;
            this.Error = null;
        }

        public ReasonForNoDsr Reason { get; set; }
        public bool ReadyToCommunicate => Dsr == 1;
        /// <summary>
        /// Builds a new snapshot on every read, so two reads give two distinct objects.
        /// </summary>
        public IVehiclePowerState PowerState => new VehiclePowerState(this);
        public Exception Error { get; private set; }
        public INodeId RespondingNode { get; internal set; }
        public void Fill(IVehicle vehicle)
        {
            vehicle.VehiclePowerState = new VehiclePowerState(this);
        }

        public byte DsrHasBeenDown => communicationStatus.dsrHasBeenDown;

        public byte Dsr => communicationStatus.currentDsrStatus;

    }
}
