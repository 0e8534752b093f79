/*
 * Groups the DoIP entities that belong to one vehicle. The vehicle starts with the entity it is
 * created for and takes its VIN and group identifier from that first entity; entities added later
 * only join the list.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.DoIP.Iso13400.Messages;

namespace Torronix.ApciPlus.DoIP.Entities
{
    internal class DoipVehicle : List<IDoipEntity>, IDoipVehicle
    {
        public DoipVehicle(IDoipEntity doipEntity)
        {
            this.Add(doipEntity);
        }

        public string Vin => this[0].Vin;

        public Gid Gid => this[0].Gid;

        /// <summary>
        /// True when every entity reports the synchronization status 0x00 (VIN/GID synchronized);
        /// an entity without a synchronization status counts as not synchronized.
        /// </summary>
        public bool Synchronized => this.All(e => e.Synchronized == 0);
    }
}
