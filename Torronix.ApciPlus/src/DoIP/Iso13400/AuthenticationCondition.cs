/*
 * Three-way authentication setting; OnlyAtReservedOem is 0 and therefore the default.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400
{
    //Used for DoipRemote class
    internal enum AuthenticationCondition
    {
        OnlyAtReservedOem = 0,
        Always = 1,
        Never = 2
    }
}
