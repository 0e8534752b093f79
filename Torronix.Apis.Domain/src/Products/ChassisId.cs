/*
 * Validates and normalises a chassis id made of a series of up to five ASCII letters or digits and
 * a positive number of up to six digits. Both constructors run the static parse helpers and throw
 * InvalidChassisIdException on any failure. As a result, every instance holds a five-character
 * upper-case series padded right with spaces and a six-digit number padded left with zeros.
 * ToString joins them into eleven characters that the string constructor, Parse, IsValid and
 * TryParse accept back, and equality compares the normalised parts.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Torronix.Apis.Domain.Products
{
    public class ChassisId
    {
        public string ChassisSeries { get; }

        public string ChassisNumber { get; }

        /// <summary>
        /// Newtonsoft.Json deserialises through this constructor, so stored values are validated
        /// and normalised again; for example ("ab12", "42") gives "AB12 " and "000042".
        /// </summary>
        [JsonConstructor]
        public ChassisId(string chassisSeries, string chassisNumber)
        {
            bool validChassisSeries;
            var parsedChassisSeries = ParseChassisSeries(chassisSeries, out validChassisSeries);
            if (!validChassisSeries)
            {
                throw new InvalidChassisIdException();
            }

            bool validChassisNumber;
            var parsedChassisNumber = ParseChassisNumber(chassisNumber, out validChassisNumber);
            if (!validChassisNumber)
            {
                throw new InvalidChassisIdException();
            }

            ChassisSeries = parsedChassisSeries;
            ChassisNumber = parsedChassisNumber;
        }


        public ChassisId(string chassisId)
        {
            bool validChassisId;
            var parsedChassisId = ParseChassisId(chassisId, out validChassisId);
            if (!validChassisId)
            {
                throw new InvalidChassisIdException();
            }

            // The parsed text is always eleven characters, a five-character series and a number of
            // at most six digits padded to six, so these offsets stay within it.
            ChassisSeries = parsedChassisId.Substring(0, 5);
            ChassisNumber = parsedChassisId.Substring(5, 6);
        }

        /// <summary>
        /// Returns the normalised series plus number, or an empty string with the flag false.
        /// Length is checked before any trimming, so surrounding spaces count toward the eleven,
        /// and a ten-character form such as "AB12000042" is rejected rather than split.
        /// </summary>
        internal static string ParseChassisId(string chassisId, out bool validChassisId)
        {
            validChassisId = true;
            var chassisSeries = string.Empty;
            var chassisNumber = string.Empty;

            if (chassisId == null || chassisId.Trim() == string.Empty)
            {
                validChassisId = false;
                return string.Empty;
            }

            if (chassisId.Length == 11)
            {
                bool validSeries;
                // The first five characters go to the series parser and the last six to the number
                // parser; for "ab12 000042" that is "ab12 " and "000042".
                chassisSeries = ParseChassisSeries(chassisId.Substring(0, chassisId.Length - 6), out validSeries);
                // The number is still parsed after a series failure, but this guard keeps a false
                // flag from being set back to true.
                if (validChassisId)
                {
                    validChassisId = validSeries;
                }

                bool validNumber;
                chassisNumber = ParseChassisNumber(chassisId.Substring(chassisId.Length - 6, 6), out validNumber);
                if (validChassisId)
                {
                    validChassisId = validNumber;
                }
            }
            else
            {
                validChassisId = false;
            }

            return validChassisId ? (chassisSeries + chassisNumber) : string.Empty;
        }

        /// <summary>
        /// Trims, then rejects more than six characters, non-numeric text, zero and negatives; for example "
        /// 42" becomes "000042".
        /// </summary>
        internal static string ParseChassisNumber(string chassisNumber, out bool validChassisNumber)
        {
            validChassisNumber = true;

            if (chassisNumber == null)
            {
                chassisNumber = string.Empty;
            }

            // Trimming comes before the length check, so " 42 " passes as two characters.
            chassisNumber = chassisNumber.Trim();

            {
                if (chassisNumber.Length > 6)
                {
                    validChassisNumber = false;
                    return string.Empty;
                }
            }

            int parsedChassisNumber;

            // When parsing fails the out value is 0, so the next check also returns the empty
            // string for text such as "12a".
            if (!int.TryParse(chassisNumber, out parsedChassisNumber))
            {
                validChassisNumber = false;
            }

            if (parsedChassisNumber <= 0)
            {
                validChassisNumber = false;
                return string.Empty;
            }


            // The input had at most six characters and the value is positive, so the text has one
            // to six digits and padding always yields six; "007" becomes 7 and then "000007".
            return parsedChassisNumber.ToString(CultureInfo.InvariantCulture).PadLeft(6, '0');
        }

        /// <summary>
        /// Blank input, more than five characters or characters outside ASCII letters and digits mark it invalid, but the
        /// padded upper-case text is still returned, so callers must check the flag.
        /// </summary>
        internal static string ParseChassisSeries(string chassisSeries, out bool validChassisSeries)
        {
            validChassisSeries = true;

            if (chassisSeries == null)
            {
                chassisSeries = string.Empty;
            }

            chassisSeries = chassisSeries.Trim();

            if (chassisSeries == string.Empty || chassisSeries.Length > 5)
            {
                validChassisSeries = false;
            }

            if (!Regex.IsMatch(chassisSeries, "^[0-9a-zA-Z]*$"))
            {
                validChassisSeries = false;
            }

            // Invalid input still comes back padded and upper-cased; "ab1" returns "AB1  ".
            return chassisSeries.PadRight(5, ' ').ToUpperInvariant();
        }
        public override string ToString()
        {
            return ChassisSeries + ChassisNumber;
        }

        /// <summary>
        /// Catches any exception from the constructor, not only InvalidChassisIdException, and
        /// reports it as false with a null result.
        /// </summary>
        public static bool TryParse(string chassisId, out ChassisId result)
        {
            try
            {
                result = new ChassisId(chassisId);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public static bool IsValid(string chassisId)
        {
            bool validChassisId;
            ParseChassisId(chassisId, out validChassisId);

            return validChassisId;
        }

        /// <summary>
        /// Returns the normalised eleven-character string rather than a ChassisId, and throws on
        /// invalid input.
        /// </summary>
        public static string Parse(string chassisId)
        {
            bool validChassisId;
            chassisId = ParseChassisId(chassisId, out validChassisId);
            if (!validChassisId)
            {
                throw new InvalidChassisIdException();
            }

            return chassisId;
        }

        /// <summary>
        /// Compares the already normalised parts ordinally, so ids built from ("ab12", "42") and
        /// from "AB12 000042" are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ChassisId;
            if (other == null)
            {
                return false;
            }

            return string.Equals(ChassisSeries, other.ChassisSeries) && string.Equals(ChassisNumber, other.ChassisNumber);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((ChassisSeries != null ? ChassisSeries.GetHashCode() : 0) * 397) ^ (ChassisNumber != null ? ChassisNumber.GetHashCode() : 0);
            }
        }
    }
}
