/*
 * Builds connection info from settings and reads hardware status per connection.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.DoIP
{
  internal interface IDoipConnectionInfoFactory
  {
    IConnectionInfo CreateInfo(IConnectionSettings settings);
    bool IsDoipEntityCreator { get; }
    IHardwareStatus GetHardwareStatus(IConnection connection);
  }
}
