/*
 * Gathers an ECU's identification: hardware, software and data components, chassis ID, VIN, node
 * name and its captions, plus a mutable list of exceptions and a Clone method.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IEcuIdentification
    {
        IHardwareComponents HardwareComponents { get; }
        IApplicationComponents SoftwareComponents { get; }
        IApplicationComponents DataComponents { get; }
        IChassisIdentification ChassisId { get; }
        IVehicleIdentificationNumber VIN { get; }
        List<System.Exception> Exceptions { get; }
        INodeName NodeName { get; }
        INodeNameCaptions NodeNameCaptions { get; }
        IEcuIdentification Clone();
    }
}
