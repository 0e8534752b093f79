/*
 * Holds the entities found by discovery and groups them into vehicles. The constructor attaches to
 * each entity the status and power mode responses received from its IP address. GetDoipVehicles
 * then sorts the enriched entities into three working lists, merging them by group identifier or
 * by vehicle identification number, and returns the lists as one. The lists are rebuilt on every
 * call, so repeated calls give fresh vehicle objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Torronix.ApciPlus.DoIP.Entities;
using Torronix.ApciPlus.DoIP.Iso13400.Messages;
using Torronix.ApciPlus.Utilities;
using Tea2PlusEntities = Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest
{
    /// <summary>
    ///     Doip entity discovery results
    /// </summary>
    internal class DoipEntityResult : GenericResults<IDoipEntity>, IDoipEntityResults
    {
        /// <summary>
        /// Working list for vehicles grouped by Gid; after GetDoipVehicles it also holds the VIN
        /// and unsynchronized vehicles, because those lists are appended to it before it is
        /// returned.
        /// </summary>
        private List<IDoipVehicle> gidList;

        private List<IDoipVehicle> vinList;

        private List<IDoipVehicle> garbageList;

        /// <summary>
        /// Initiate DoipEntityResult
        /// </summary>
        /// <param name="results">Doip entities</param>
        /// <param name="statusResults">Doip status supplements for the Doip entities</param>
        /// <param name="powerModeInformationResponses">Doip power mode information supplements for the Doip entities</param>
        internal DoipEntityResult(
            IList<IDoipEntity> results,
            IDictionary<IPAddress, DoipEntityStatusResponse> statusResults,
            IDictionary<IPAddress, DiagnosticPowerModeInformationResponse> powerModeInformationResponses)
            : base(results)
        {
            // The foreach casts every entry of the base list to the Tea2Plus DoipEntity class, so
            // an entry of another IDoipEntity type throws InvalidCastException.
            foreach (Tea2PlusEntities.DoipEntity doipEntity in this.list)
            {
                SearchForStatusAndAddIfFound(statusResults, doipEntity);
                SearchForPowerModeAndAddIfFound(powerModeInformationResponses, doipEntity);
            }
        }

        private static void SearchForPowerModeAndAddIfFound(
            IDictionary<IPAddress, DiagnosticPowerModeInformationResponse> powerModeInformationResponses,
            Tea2PlusEntities.DoipEntity doipEntity)
        {
            if (powerModeInformationResponses != null)
            {
                // When no IP matches, SingleOrDefault over the pairs returns a default pair with a
                // null key, which the null checks below detect; a null dictionary leaves the
                // entity's power mode untouched.
                var powerModeResponse =
                    powerModeInformationResponses.SingleOrDefault(s => s.Key.Equals(doipEntity.Ip));
                if (powerModeResponse.Key != null && powerModeResponse.Value != null)
                {
                    doipEntity.PowerMode = powerModeResponse.Value.DiagnosticPowerMode;
                }
            }
        }

        private static void SearchForStatusAndAddIfFound(
            IDictionary<IPAddress, DoipEntityStatusResponse> statusResults,
            Tea2PlusEntities.DoipEntity doipEntity)
        {
            if (statusResults != null)
            {
                var statusResult = statusResults.SingleOrDefault(s => s.Key.Equals(doipEntity.Ip));
                if (statusResult.Key != null && statusResult.Value != null)
                {
                    doipEntity.Status = new Tea2PlusEntities.EntityStatus(statusResult.Value);
                }
            }
        }

        /// <summary>
        /// Gets the list of Doip vehicles discovered
        /// </summary>
        /// <returns>A list of Doip vehicles</returns>
        public IEnumerable<IDoipVehicle> GetDoipVehicles()
        {
            this.gidList = new List<IDoipVehicle>();
            this.vinList = new List<IDoipVehicle>();
            this.garbageList = new List<IDoipVehicle>();

            foreach (var doipEntity in this.list)
            {
                // Entities without a synchronization value are never merged. Example: E1 (sync 0,
                // Gid G) and E2 (sync 1, Gid G) both go through AddByGid, E3 (sync 1, no Gid) goes
                // through AddByVin, and E4 (no sync) gets a vehicle of its own in the last list.
                if (doipEntity.Synchronized != null)
                {
                    // A zero value always groups by Gid, even when Gid is null; any other value
                    // groups by Gid when one is present and by VIN otherwise.
                    if (doipEntity.Synchronized.Value == 0)
                    {
                        this.AddByGid(doipEntity);
                    }
                    else if (doipEntity.Gid != null)
                    {
                        this.AddByGid(doipEntity);
                    }
                    else
                    {
                        this.AddByVin(doipEntity);
                    }
                }
                else
                {
                    this.AddToGarbage(doipEntity);
                }
            }

            // Appending in this order fixes the output: Gid vehicles first, then VIN vehicles,
            // then unsynchronized ones, each group in discovery order.
            this.gidList.AddRange(this.vinList);
            this.gidList.AddRange(this.garbageList);
            return this.gidList;
        }

        /// <summary>
        ///     Add device to garbage list
        /// </summary>
        /// <param name="doipEntity">Device to be added to garbage list</param>
        private void AddToGarbage(IDoipEntity doipEntity)
        {
            var devEntity = new DoipVehicle(doipEntity);
            this.garbageList.Add(devEntity);
        }

        /// <summary>
        ///     Adds a Tea2 vehicle by vehicle identification Number
        /// </summary>
        /// <param name="doipEntity">Device to be added to vehicle list</param>
        private void AddByVin(IDoipEntity doipEntity)
        {
            // A new vehicle is created only when no vehicle in the VIN list has an equal, non-null
            // VIN; otherwise the entity is added to the matching vehicle.
            var deViceEntity = this.vinList.SingleOrDefault(dev => dev.Vin != null && dev.Vin.Equals(doipEntity.Vin)) as
                               DoipVehicle;

            if (deViceEntity != null)
            {
                deViceEntity.Add(doipEntity);
            }
            else
            {
                var devEntity = new DoipVehicle(doipEntity);
                this.vinList.Add(devEntity);
            }
        }

        /// <summary>
        ///     Adds a Tea2 vehicle by Global identification Number
        /// </summary>
        /// <param name="doipEntity">Device to be added to vehicle list</param>
        private void AddByGid(IDoipEntity doipEntity)
        {
            var deViceEntity = this.gidList.SingleOrDefault(dev => dev.Gid != null && dev.Gid.Equals(doipEntity.Gid)) as
                               DoipVehicle;

            if (deViceEntity != null)
            {
                deViceEntity.Add(doipEntity);
            }
            else
            {
                var devEntity = new DoipVehicle(doipEntity);
                this.gidList.Add(devEntity);
            }
        }
    }
}
