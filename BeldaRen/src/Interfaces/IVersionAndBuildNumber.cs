/*
 * Lets shared code read the app's version number from the platform.
 */
namespace BeldaRen.Interfaces
{
    public interface IVersionAndBuildNumber
    {
        string GetVersionNumber();
    }
}
