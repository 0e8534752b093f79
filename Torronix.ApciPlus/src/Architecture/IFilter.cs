/*
 * Base for all filter types; Clone returns object, so callers must cast the copy.
 */
namespace Torronix.ApciPlus.Architecture
{
    public interface IFilter
    {
        object Clone();
    }
}
