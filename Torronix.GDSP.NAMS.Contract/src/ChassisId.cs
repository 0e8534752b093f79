using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    /// <summary>
    /// Chassis ID.
    /// </summary>
    /// <remarks>
    /// All Torronix Product lines except Buses and Coaches are on Chassis Id format.
    /// Chassis Id contains 3 data items of the Torronix Product, Series, Number and Type.
    /// Chassis Id is also known as TTC, Traffic Type Code, on Torronix Trucks.
    /// ChassisId is only possible on CV-produced products, all other has to be on VIN-format
    /// and cannot be sent as ChassisId.
    /// </remarks>
    public class ChassisId
    {
        private const int SeriesMaxLength = 5;
        private const int NumberMaxLength = 6;

        /// <summary>
        /// Series.
        /// </summary>
        [Required]
        [StringLength(SeriesMaxLength, MinimumLength = 1)]
        [RegularExpression("^[0-9A-Za-z]{1,5}\\s{0,4}$")]
        public string Series { get; set; }
        /// <summary>
        /// Number.
        /// </summary>
        /// <remarks>
        /// Is always numeric and can have <code>TypeRawFormat.Series.TypePrecursor</code> leading zeroes.
        /// </remarks>
        [Required]
        [StringLength(NumberMaxLength, MinimumLength = 1)]
        [RegularExpression("^[0-9]{1,6}$")]
        public string Number { get; set; }

        /// <summary>
        /// Returns ChassisID in padded file system format for the cache system
        /// </summary>
        /// <returns>ChassisID in padded file system format.</returns>
        public override string ToString()
        {
            // Pads the series on the right with spaces to five characters and the number on the
            // left with zeros to six, giving a fixed eleven-character key. For example, series
            // "FH" and number "1234" become "FH   001234".
            var paddedseries = Series.PadRight(SeriesMaxLength, ' ');
            var paddednumber = Number.PadLeft(NumberMaxLength, '0');

            // Inputs longer than the maximum lengths are not truncated, so the key is then longer
            // than eleven characters. A null Series or Number throws here.
            return paddedseries + paddednumber;
        }
    }
}
