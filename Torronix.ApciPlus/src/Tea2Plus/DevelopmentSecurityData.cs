/*
 * Security data of an ECU in development mode, where the key is derived from the seed by a fixed
 * rule (ones or twos complement) instead of a secret.
 */

namespace Torronix.ApciPlus.Tea2Plus
{
    public class DevelopmentSecurityData : ISecurityData
    {
        private readonly DevelopmentKeyCalculation developmentKeyCalculation;

        public DevelopmentSecurityData(byte securityAccessType, byte[] operatingState, DevelopmentKeyCalculation developmentKeyCalculation)
        {
            AccessLevel = securityAccessType;
            AccessDataRecord = operatingState;
            this.developmentKeyCalculation = developmentKeyCalculation;
        }

        public byte AccessLevel { get; }

        public byte[] AccessDataRecord { get; }

        /// <summary>
        /// Ones complement inverts every byte of the seed; twos complement negates the seed read
        /// as one big-endian number.
        /// </summary>
        public byte[] CalculateKey(byte[] seed)
        {
            var key = new byte[seed.Length];
            for (int i = 0; i < seed.Length; i++)
            {
                key[i] = (byte)~seed[i];
            }

            if (developmentKeyCalculation == DevelopmentKeyCalculation.TwosComplement)
            {
                for (int i = key.Length - 1; i >= 0; i--)
                {
                    if (++key[i] != 0)
                    {
                        break;
                    }
                }
            }

            return key;
        }
    }
}
