/*
 * Supplies security data at an access level chosen by the caller, with a null access data record.
 * CalculateKey hands the seed, the stored MSW part number and that level to an IKeyCalculator,
 * which produces the key.
 */
using Torronix.ApciPlus.Tea2Plus;

namespace ApciOnlineStorageClientData
{
    internal class OnlineSecurityData : ISecurityData
    {
        private readonly IKeyCalculator keyCalculator;
        private readonly string mswPartNumber;

        public OnlineSecurityData( IKeyCalculator keyCalculator, string mswPartNumber, byte accessLevel )
        {
            this.keyCalculator = keyCalculator;
            this.mswPartNumber = mswPartNumber;
            this.AccessLevel = accessLevel;
            this.AccessDataRecord = null;
        }
        public byte AccessLevel { get; }
        public byte[] AccessDataRecord { get; }
        
        public byte[] CalculateKey( byte[] seed )
        {
            return keyCalculator.CalculateKey( mswPartNumber, AccessLevel, seed );
        }
    }
}
