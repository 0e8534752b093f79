
/*
 * Holds the process-wide INetFactory that creates the TCP clients and logs used here; it must be
 * assigned before either is needed.
 */
namespace Torronix.Vocom2Rp1210Client
{
   public static class Architecture
   {
      public static INetFactory NetFactory { get; set; }
   }
}
