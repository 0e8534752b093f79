using System;

namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// What the online storage needs to compute an encrypted TEA2 login: the two password bytes
    /// and the encryption data the control unit sent with its seed reply.
    /// </summary>
    [Serializable]
    public class Tea2EncryptedLoginRequestContainer
    {
        public Tea2EncryptedLoginRequestContainer(byte passwordHigh, byte passwordLow, byte[] encryptionData)
        {
            PasswordHigh = passwordHigh;
            PasswordLow = passwordLow;
            EncryptionData = encryptionData;
        }

        public byte PasswordHigh { get; private set; }
        public byte PasswordLow { get; private set; }
        public byte[] EncryptionData { get; private set; }
    }
}
