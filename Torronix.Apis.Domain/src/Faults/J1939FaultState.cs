/*
 * J1939 fault states; Undefined is zero, so it is the default value.
 */
namespace Torronix.Apis.Domain.Faults
{
    public enum J1939FaultState
    {
        Undefined = 0,
        Active,
        Inactive,
        Pending
    }
}
