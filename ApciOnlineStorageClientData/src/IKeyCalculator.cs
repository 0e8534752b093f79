/*
 * Declares how a key is computed from an msw string, an access level and seed bytes.
 */
namespace ApciOnlineStorageClientData
{
    internal interface IKeyCalculator
    {
        byte[] CalculateKey( string msw, byte level, byte[] seed );
    }
}
