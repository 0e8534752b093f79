/*
 * RP1210 return code names used when checking the results of the RP1210 calls.
 */
namespace Torronix.Vocom2Rp1210Client
{
   internal static class RP1210_ERRORS
   {
      public const short ERR_NO_ERRORS = 0;
   }
}
