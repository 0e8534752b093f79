/*
 * Result value of the RP1210 calls of the ports.
 */
namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    internal static class Rp1210Helper
    {
        /// <summary>
        /// RP1210 NO_ERRORS: the call succeeded.
        /// </summary>
        public const short RP1210_NO_ERRORS = 0;
    }
}
