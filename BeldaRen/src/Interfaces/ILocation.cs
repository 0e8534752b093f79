/*
 * Lets shared code check location services and open their settings.
 */
namespace BeldaRen.Interfaces
{
    public interface ILocation
    {
        bool IsLocationServiceEnabled();
        void OpenLocationSetting();
    }
}
