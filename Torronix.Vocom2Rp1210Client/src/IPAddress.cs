/*
 * Wraps an address string without checking it; ToString returns exactly the string given to the
 * constructor.
 */
namespace Torronix.Vocom2Rp1210Client
{
   public class IPAddress
   {
      private string address;

      public IPAddress(string address)
      {
         this.address = address;
      }

      public override string ToString()
      {
         return this.address;
      }
   }
}
