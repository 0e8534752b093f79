/*
 * Encrypts and decrypts bytes, decrypts XML text, and can create a new byte array. It can also
 * persist or restore its state, optionally in the machine key store.
 */
using System.Security.Cryptography;

namespace Torronix.ApciPlus.Tools
{
    internal interface IEncryptionProvider
    {
        byte[] CreateNew();
        byte[] Encrypt(byte[] data);
        byte[] Decrypt(byte[] data);
        string Decrypt(string xml);
        void Persist(bool useMachineKeyStore);
        void RestorePersisted();
    }
}
