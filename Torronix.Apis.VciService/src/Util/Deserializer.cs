/*
 * Turns a text blob describing one device into a VciDevice by cutting out each named field's value
 * and converting it to an int, string, enum or IP address. Each converter goes through
 * GetDeviceFieldAsString, which finds the value by plain text search, so the fields can appear in
 * any order.
 */
using System;
using System.Net;
using Torronix.Apis.VciService.Exceptions;
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService.Util
{
    public class Deserializer
    {
        /// <summary>
        /// Returns null for null input. Any field that can't be found or converted makes the whole
        /// call throw, so no partly filled device is ever returned.
        /// </summary>
        public static VciDevice FromStringDataToDevice(string rawData)
        {
            if (rawData == null)
            {
                return null;
            }

            // The serial number goes through the constructor. The other fields come from
            // object-initializer assignments, each of which rescans rawData from the start.
            return new VciDevice(GetDeviceFieldAsInt(rawData, "SerialNumber"))
            {
                ConnectionType = GetDeviceFieldAsConnectionType(rawData, "ConnectionType"),
                DeviceId = GetDeviceFieldAsInt(rawData, "DeviceId"),
                DeviceName = GetDeviceFieldAsString(rawData, "DeviceName"),
                DeviceStatus = GetDeviceFieldAsDeviceStatus(rawData, "DeviceStatus"),
                DeviceVariant = GetDeviceFieldAsInt(rawData, "DeviceVariant"),
                IP = GetDeviceFieldAsIp(rawData, "IP"),
                PackageVersion = GetDeviceFieldAsString(rawData, "SF2 Version")
            };
        }

        private static IPAddress GetDeviceFieldAsIp(string rawData, string fieldName)
        {
            return IPAddress.Parse(GetDeviceFieldAsString(rawData, fieldName));
        }

        private static DeviceStatus GetDeviceFieldAsDeviceStatus(string rawData, string fieldName)
        {
            DeviceStatus deviceStatus;
            // Parsing ignores case. IsDefined also rejects numeric text such as "7", which
            // TryParse would accept even though no DeviceStatus member has that value.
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
            // int.Parse throws on empty or non-numeric text, or on a value outside the int range.
            return int.Parse(GetDeviceFieldAsString(rawData, fieldName));
        }

        private static string GetDeviceFieldAsString(string rawData, string fieldName)
        {
            // Skips the field name and one separator character after the first ordinal match. For
            // example, in "DeviceId(42)" the name is 8 characters, so the cut starts 9 characters
            // in, at "42)".
            string valueAndRest = rawData.Substring(rawData.IndexOf(fieldName, StringComparison.Ordinal) + fieldName.Length +
                                                    1);
            // Keeps everything up to the next ")". In the example above that gives "42".
            return valueAndRest.Substring(0, valueAndRest.IndexOf(")", StringComparison.Ordinal));
        }
    }
}
