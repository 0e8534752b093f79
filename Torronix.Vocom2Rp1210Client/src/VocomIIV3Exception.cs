/*
 * Exception type carrying only a message, with no inner exception.
 */
using System;

namespace Torronix.Vocom2Rp1210Client
{
  public class VocomIIV3Exception : Exception
  {
    public VocomIIV3Exception(string message) : base(message)
    {
    }
  }
}
