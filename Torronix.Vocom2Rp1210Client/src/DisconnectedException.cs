/*
 * Exception type that adds nothing to the base Exception.
 */
using System;

namespace Torronix.Vocom2Rp1210Client
{
   public class DisconnectedException : Exception
   {
      public DisconnectedException() : base() { }
   }
}
