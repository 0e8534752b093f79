using System;

namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// The encrypted password bytes that the online storage returns for a
    /// Tea2EncryptedLoginRequestContainer.
    /// </summary>
    [Serializable]
    public class Tea2EncryptedLoginResponseContainer
    {
        public byte PasswordHigh { get; set; }
        public byte PasswordLow { get; set; }
    }
}
