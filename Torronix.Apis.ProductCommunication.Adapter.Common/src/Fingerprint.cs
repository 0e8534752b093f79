/*
 * Validates a partner or dealer id and derives a seven-character fingerprint from it. The id must
 * be two letters followed by digits, with an even total length from 4 to 10 and no spaces. The
 * letters are copied as they are, each following two-digit pair becomes one character, and the
 * remaining positions are filled with spaces.
 */
using System;

using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal class FingerPrint
    {
        /// <summary>
        ///     This util class calculates the Fingerprint from a PartnerOrDealerId
        ///     The PartnerOrDealerId must start with two letters followed only by digits
        /// </summary>
        /// <param name="partnerId">The partner or dealer id</param>
        internal FingerPrint(string partnerId)
        {
            if (string.IsNullOrEmpty(partnerId))
            {
                throw new ArgumentNullException(nameof(partnerId));
            }

            // Validation throws FingerprintException before any parsing, which guarantees at least
            // one digit pair and at most four.
            IsPartnerIdValid(partnerId);
            Fingerprint = GenerateFingerPrint(partnerId);
        }

        public string Fingerprint { get; }

        private string GenerateFingerPrint(string partnerId)
        {
            var length = partnerId.Length;
            var partnerIdCharArray = partnerId.ToCharArray();
            var fingerPrintCharArray = new char[7];

            //copy first two chars as-is unaffected by offset
            fingerPrintCharArray[0] = partnerIdCharArray[0];
            fingerPrintCharArray[1] = partnerIdCharArray[1];
            int lastUsedIndex = 0;
            // For length 10 there are four pairs, filling indices 2 to 5, so index 6 is always a
            // blank.
            for (var i = 0; i < (length - 2) / 2; i++)
            {
                var start = 2 * i + 2;
                var value = int.Parse(partnerId.Substring(start, 2));
                lastUsedIndex = i + 2;
                // Each pair value 0..99 becomes 27..126 before AddOffset. For "AB0512", pair 05
                // gives 32, then 65 ('A'), and pair 12 gives 39, then 72 ('H'), so the fingerprint
                // is "ABAH" plus three spaces.
                fingerPrintCharArray[lastUsedIndex] = char.ConvertFromUtf32(AddOffset(value + 27))[0];
            }

            //last chars added as " "(blanks)
            for (var i = lastUsedIndex + 1; i < fingerPrintCharArray.Length; i++)
            {
                // lastUsedIndex starts at 0, so this loop relies on the guaranteed first pair;
                // with no pair it would overwrite the second letter.
                fingerPrintCharArray[i] = char.ConvertFromUtf32(32)[0];
            }

            return new string(fingerPrintCharArray);
        }

        private static int AddOffset(int value)
        {
            // Shifted values 27..93 (pairs 00..66) map to 60..126, and 94..126 (pairs 67..99) map
            // to 254..286; each is a single UTF-16 character.
            if (value < 94)
            {
                value += 33;
            }
            else if (value >= 94)
            {
                value += 160;
            }

            return value;
        }

        private static void IsPartnerIdValid(string partnerId)
        {
            if (partnerId.Length < 2 || char.IsLetter(partnerId[0]) == false || char.IsLetter(partnerId[1]) == false)
            {
                throw new FingerprintException("The Partner/DealerId was not valid: The first two characters was not letters");
            }

            if (partnerId.Contains(" "))
            {
                throw new FingerprintException("The Partner/DealerId was not valid: The partnerId contains whitespaces");
            }

            var remainingPartnerIdWithoutFirstTwoCharacters = partnerId.Substring(2);

            for (var index = 0; index < remainingPartnerIdWithoutFirstTwoCharacters.Length; index++)
            {
                if (char.IsDigit(remainingPartnerIdWithoutFirstTwoCharacters[index]) == false)
                {
                    throw new FingerprintException("The Partner/DealerId was not valid: Some character beside the first two characters where not digits");
                }
            }

            // These length checks run after the character checks, so a short id with a non-digit
            // reports the character error first.
            if (partnerId.Length < 4)
            {
                throw new FingerprintException("The Partner/DealerId was not valid: The partnerId was too short");
            }

            if (partnerId.Length % 2 != 0)
            {
                throw new FingerprintException("The Partner/DealerId was not valid: The ID was not even");
            }

            if (partnerId.Length > 10)
            {
                throw new FingerprintException("The Partner/DealerId was not valid: The partnerId was too long");
            }
        }
    }
}
