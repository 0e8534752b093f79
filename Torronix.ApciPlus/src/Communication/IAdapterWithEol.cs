/*
 * Separate from IAdapter; switches EOL on or off for one connection.
 */
namespace Torronix.ApciPlus.Communication
{
    public interface IAdapterWithEol
    {
        void SetEolOn(IConnection connection);
        void SetEolOff(IConnection connection);
    }
}
