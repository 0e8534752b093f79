/*
 * Read-only root cause given as component, mission, location and text strings.
 */
namespace Torronix.ApciPlus.Architecture
{
    public interface IRootCause
    {
        string Component { get; }
        string Mission { get; }
        string Location { get; }
        string Text { get; }
    }
}
