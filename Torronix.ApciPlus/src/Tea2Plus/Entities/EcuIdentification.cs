/*
 * What a Tea2Plus ECU tells about itself: hardware, software and data components, chassis id, VIN
 * and node name (with their captions), each read from its own data identifier, and the exceptions
 * met while reading them.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class EcuIdentification : IEcuIdentification
    {
        public IHardwareComponents HardwareComponents { get; set; }

        public IApplicationComponents SoftwareComponents { get; set; }

        public IApplicationComponents DataComponents { get; set; }

        public IChassisIdentification ChassisId { get; set; }

        public IVehicleIdentificationNumber VIN { get; set; }

        public List<Exception> Exceptions { get; } = new List<Exception>();

        public INodeName NodeName { get; set; }

        public INodeNameCaptions NodeNameCaptions { get; set; }

        public IEcuIdentification Clone()
        {
            var clone = new EcuIdentification
            {
                HardwareComponents = HardwareComponents,
                SoftwareComponents = SoftwareComponents,
                DataComponents = DataComponents,
                ChassisId = ChassisId,
                VIN = VIN,
                NodeName = NodeName?.Clone(),
                NodeNameCaptions = NodeNameCaptions
            };
            clone.Exceptions.AddRange(Exceptions);
            return clone;
        }
    }
}
