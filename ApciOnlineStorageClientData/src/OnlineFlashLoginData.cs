/*
 * Supplies security data for a flash login at access level 1 with no access data record. The key
 * for a seed comes from an ISignFlashLoginCalculator, which signs the seed together with the
 * hardware part number given at construction.
 */
using Torronix.ApciPlus.Tea2Plus;

namespace ApciOnlineStorageClientData
{
    public class OnlineFlashLoginData : ISecurityData
    {
        private readonly ISignFlashLoginCalculator calculator;
        private readonly string hwPartNumber;

        public OnlineFlashLoginData(
                                    ISignFlashLoginCalculator calculator,
                                    string hwPartNumber )
        {
            this.calculator = calculator;
            this.hwPartNumber = hwPartNumber;
            AccessLevel = 1;
        }

        public byte AccessLevel { get; }
        public byte[] AccessDataRecord { get; }

        public byte[] CalculateKey( byte[] seed )
        {
            return calculator.SignFlashLogin(
                                             hwPartNumber,
                                             seed );
        }
    }
}
