/*
 * Opening the native library from a connection object: the library is opened by adapter id,
 * protocol name and RP1210 driver path, so the J1587 connection is taken apart into those values
 * the way the RP1210 adapter builds its connection string.
 */
using System.IO;
using System.Text;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.GenericRp1210;

namespace Torronix.ApciPlus.ApciWrapper
{
    public static partial class Apci
    {
        internal partial class DllWrapper
        {
            /// <summary>
            /// Opens a J1587 connection on an RP1210 adapter with RP1210B settings; any other
            /// connection gives Rp1210CommunicationTypeIsNotSelected, and a connection string
            /// without a second ':' field gives InvalidParam.
            /// </summary>
            public ApciDef.ReturnCode APCIUseRp1210CommunicationEx(IConnection connection, uint[] password, StringBuilder apciDllVersion,
                StringBuilder rp1210DllVersion, StringBuilder rp1210ApiVersion, StringBuilder currentFwVersion, StringBuilder recommendedFwVersion)
            {
                var adapter = connection.Adapter as Rp1210Adapter;
                var info = connection.Info as Rp1210Info;
                var carrier = info?.Carrier as Rp1210Connection;
                var adapterSettings = connection.Settings.AdapterSettings as Rp1210BAdapterSettings;
                var j1587Settings = connection.Settings.CommunicationSettings as SaeJ1587Settings;
                if (!(connection.Protocol is SaeJ1587) || adapter == null || carrier == null || adapterSettings == null)
                {
                    return ApciDef.ReturnCode.Rp1210CommunicationTypeIsNotSelected;
                }

                var connectionParameters = adapter.GetConnectionString(j1587Settings, adapterSettings).Split(':');
                if (connectionParameters.Length < 2)
                {
                    return ApciDef.ReturnCode.InvalidParam;
                }

                return APCIUseRp1210CommunicationEx(adapter.DeviceId, Rp1210ConnectionString.GetRp1210Name(connection.Protocol), adapter.TimestampWeight,
                    Path.ChangeExtension(adapter.Rp1210Name, "dll"), connectionParameters[1], password, apciDllVersion, rp1210DllVersion,
                    rp1210ApiVersion, currentFwVersion, recommendedFwVersion, carrier.ClientId, info.Rp1210ConnectionCallback,
                    (int)(j1587Settings?.DsrHandlingInApci ?? default));
            }
        }
    }
}
