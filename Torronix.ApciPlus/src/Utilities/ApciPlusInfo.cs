/*
 * Returns the version of the assembly containing ApciPlusInfo, as dotted text.
 */
using System.Reflection;
namespace Torronix.ApciPlus.Utilities
{
  public static class ApciPlusInfo
  {
    public static string GetVersion()
    {
      return typeof(ApciPlusInfo).Assembly.GetName().Version.ToString();
    }
  }
}
