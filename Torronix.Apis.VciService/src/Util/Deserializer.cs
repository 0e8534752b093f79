using System;
using System.Net;
using Torronix.Apis.VciService.Exceptions;
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService.Util
{
    public class Deserializer
    {
        public static VciDevice FromStringDataToDevice(string obj)
        {
            if (obj == null)
            {
                return null;
            }

            VciDevice vciDevice = new VciDevice(GetDeviceFieldAsInt(obj, "SerialNumber"))
            {
                ConnectionType = GetDeviceFieldAsConnectionType(obj, "ConnectionType"),
                DeviceId = GetDeviceFieldAsInt(obj, "DeviceId"),
                DeviceName = GetDeviceFieldAsString(obj, "DeviceName"),
                DeviceStatus = GetDeviceFieldAsDeviceStatus(obj, "DeviceStatus"),
                DeviceVariant = GetDeviceFieldAsInt(obj, "DeviceVariant"),
                IP = GetDeviceFieldAsIp(obj, "IP"),
                PackageVersion = GetDeviceFieldAsString(obj, "SF2 Version")
            };

            return vciDevice;
        }

        private static IPAddress GetDeviceFieldAsIp(string rawData, string fieldName)
        {
            return IPAddress.Parse(GetDeviceFieldAsString(rawData, fieldName));
        }

        private static DeviceStatus GetDeviceFieldAsDeviceStatus(string rawData, string fieldName)
        {
            DeviceStatus deviceStatus;
            if (Enum.TryParse(GetDeviceFieldAsString(rawData, fieldName), true, out deviceStatus) &&
                Enum.IsDefined(typeof(DeviceStatus), deviceStatus))
            {
                return deviceStatus;
            }

            throw new EnumDeserializationException("Error deserializing field DeviceStatus");
        }

        private static ConnectionType GetDeviceFieldAsConnectionType(string rawData, string fieldName)
        {
            ConnectionType connectionType;
            if (Enum.TryParse(GetDeviceFieldAsString(rawData, fieldName), true, out connectionType) &&
                Enum.IsDefined(typeof(ConnectionType), connectionType))
            {
                return connectionType;
            }

            throw new EnumDeserializationException("Error deserializing field ConnectionType");
        }

        private static int GetDeviceFieldAsInt(string rawData, string fieldName)
        {
            return int.Parse(GetDeviceFieldAsString(rawData, fieldName));
        }

        private static string GetDeviceFieldAsString(string rawData, string fieldName)
        {
            string debug = rawData.Substring(rawData.IndexOf(fieldName, StringComparison.Ordinal) + fieldName.Length +
                                             1);
            var value = debug.Substring(0, debug.IndexOf(")", StringComparison.Ordinal));

            return value;
        }
    }
}
