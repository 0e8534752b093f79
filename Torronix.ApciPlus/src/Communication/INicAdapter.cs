/*
 * Network interface adapter that exposes only its description text.
 */
namespace Torronix.ApciPlus.Communication
{
    public interface INicAdapter
    {
        string Description{ get; }
    }
}
