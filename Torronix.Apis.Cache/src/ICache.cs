/*
 * Defines a string-keyed cache that stores values of any type and reads them back by type.
 */
namespace Torronix.Apis.Cache
{
    public interface ICache
    {
        void AddItem<T>(string key, T value);

        T GetItem<T>(string key);

        void RemoveItem(string key);

        void Clear();
    }
}
