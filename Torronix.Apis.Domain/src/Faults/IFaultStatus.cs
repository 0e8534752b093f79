/*
 * Status queries that every fault status answers, whatever its protocol's encoding.
 */
namespace Torronix.Apis.Domain.Faults
{
    public interface IFaultStatus
    {
        bool IsActive { get; }
        bool IsInactive { get; }
        bool IsUndefined { get; }
    }
}
