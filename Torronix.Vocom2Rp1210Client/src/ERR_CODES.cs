/*
 * Return codes of the stream client handler towards the RP1210 calls; zero is success.
 */
namespace Torronix.Vocom2Rp1210Client
{
   internal static class ERR_CODES
   {
      public const short SUCCESS = 0;
   }
}
