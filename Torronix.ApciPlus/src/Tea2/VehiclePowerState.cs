/*
 * Wraps the outcome of a power-state query as a read-only snapshot. The constructor copies the
 * error, the two DSR flags and the no-DSR reason out of a VehiclePowerStateResult, and the
 * properties answer from that copy. ToString builds a one-line summary and adds the reason only
 * while DSR is 0.
 */
using System;
using static Torronix.ApciPlus.ApciWrapper.ApciDef;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2
{
    public class VehiclePowerState : IVehiclePowerState
    {
        private ComStatus comStatus;
        private ReasonForNoDsr reason;

        public VehiclePowerState(VehiclePowerStateResult result)
        {
            this.Error = result.Error;
            comStatus = new ComStatus() { currentDsrStatus = result.Dsr, dsrHasBeenDown = result.DsrHasBeenDown };
            reason = result.Reason;
        }

        public bool HasError => this.Error != null;
        public bool HasValue => this.Error == null;
        public Exception Error { get; private set; }
        object IVehiclePowerState.Value => this.Value;
        /// <summary>
        /// Ready only when the current DSR flag is exactly 1 and no error was recorded; any other
        /// flag value, such as 0 or 2, counts as not ready.
        /// </summary>
        public bool ReadyToCommunicate => this.comStatus.currentDsrStatus == 1 && this.Error == null;
        public INodeId RespondingNode => null;
        public ComStatus Value => comStatus;

        public override string ToString()
        {
            string description = "Vehicle power state: ";

            if (HasError)
                description += string.Format(" [Error: {0}]", Error);
            else if (HasValue)
            {
                var comStatus = this.Value;
                description += string.Format("Dsr={0}, Dsr has been down = {1}", comStatus.currentDsrStatus,
                    comStatus.dsrHasBeenDown);
                if (comStatus.currentDsrStatus == 0 && reason != null)
                {
                    description += string.Format(" Reason: {0} ({1} {2})", reason.ReasonText, reason.Reason,
                        reason.ComProvider);
                }
            }
            else
                description += "undefined";

            return description;
        }
    }
}
