/*
 * Declares signing of a flash-login seed for a part number, returning the signed bytes.
 */
namespace ApciOnlineStorageClientData
{
    public interface ISignFlashLoginCalculator
    {
        byte[] SignFlashLogin(
                              string partNumber,
                              byte[] seed );
    }
}
