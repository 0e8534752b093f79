/*
 * Declares the Vin, Gid and Synchronized flag of a DoIP vehicle, extending IIndexable of
 * IDoipEntity.
 */
using Torronix.ApciPlus.DoIP.Iso13400.Messages;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.DoIP.Entities
{
  internal interface IDoipVehicle : IIndexable<IDoipEntity>
  {
    string Vin { get; }
    Gid Gid { get; }
    bool Synchronized { get; }
  }
}
