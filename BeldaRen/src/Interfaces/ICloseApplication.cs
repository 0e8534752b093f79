/*
 * Lets shared code ask the platform to close the app.
 */
namespace BeldaRen.Interfaces
{
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
