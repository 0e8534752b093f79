/*
 * Three severity levels by implicit numbering: Information 0, Warning 1, Error 2.
 */
namespace Torronix.Apis.Nams
{
    public enum ResultMessageSeverity
    {
        Information,
        Warning,
        Error
    }
}
