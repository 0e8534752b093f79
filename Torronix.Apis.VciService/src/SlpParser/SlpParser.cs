/*
 * Turns an SLP packet into a VciDevice in four steps: ASCII decoding, trimming to the outer
 * parentheses, splitting into "(Key=value)" string pairs, then converting each pair with its own
 * getter. Every getter reads its key directly, so a packet must carry all the keys that Parse
 * uses. A missing key or a malformed value throws, and no device is returned. Enum fields fail
 * with EnumDeserializationException, while other fields fail with the exception of the framework
 * call they use.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using Torronix.Apis.VciService.Exceptions;
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService.SlpParser
{
    public class SlpParser : ISlpParser
    {
        /// <summary>
        /// Convert SLP byte array to a corresponding VciDevice instance.
        /// </summary>
        /// <param name="slpBytes">SLP package as bytes.</param>
        /// <returns>A corresponding instance of VciDevice.</returns>
        public VciDevice Parse(byte[] slpBytes)
        {
            // The constructor argument is evaluated first, then each initializer in the order
            // listed, so the first getter that throws aborts the whole parse. Bytes above 0x7F
            // decode as "?".
            var asciiText = Encoding.ASCII.GetString(slpBytes);
            var propertyString = Cleanup(asciiText);
            var properties = ParseProperties(propertyString);
            return new VciDevice(GetSerialNumber(properties))
            {
                DeviceId = GetDeviceId(properties),
                PairedTester = GetPairedTester(properties),
                PairingKey = GetPairingKey(properties),
                Kl15 = GetKl15(properties),
                Kl30 = GetKl30(properties),
                DeviceName = GetDeviceName(properties),
                DeviceVariant = GetDeviceVariant(properties),
                DeviceStatus = GetDeviceStatus(properties),
                ConnectionType = GetConnectionType(properties),
                WlanSignalStrength = GetWlanSignalStrength(properties),
                WlanMac = GetWlanMac(properties),
                IP = GetIP(properties),
                IP6 = GetIP6(properties),
                PackageDate = GetPackageDate(properties),
                PackageVersion = GetPackageVersion(properties),
                VersionBootImage = GetVersionBootImage(properties),
                VersionAppImage = GetVersionAppImage(properties),
                UpdateStatusBoot = GetUpdateStatusBoot(properties),
                UpdateStatusApp = GetUpdateStatusApp(properties),
                CurrentImageBoot = GetCurrentImageBoot(properties),
                CurrentImageApp = GetCurrentImageApp(properties),
                UpdateFrequency = GetUpdateFrequency(properties),
                HWVerProduct = GetHWVerProduct(properties)
            };
        }

        private string GetHWVerProduct(Dictionary<string, dynamic> properties)
        {
            // Values are stored as strings in dynamic slots, so this getter and the other text
            // getters convert to string at run time. A missing key throws KeyNotFoundException.
            return properties["HWVerProduct"];
        }

        private int GetUpdateFrequency(Dictionary<string, dynamic> properties)
        {
            // The dynamic argument binds to int.Parse(string) at run time. This uses the current
            // culture and throws FormatException for non-numeric text or OverflowException outside
            // the int range, and every int getter here behaves the same way.
            return int.Parse(properties["UpdateFrequency"]);
        }

        private int GetCurrentImageApp(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["CurrentImageApp"]);
        }

        private int GetCurrentImageBoot(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["CurrentImageBoot"]);
        }

        private int GetUpdateStatusApp(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["UpdateStatusApp"]);
        }

        private int GetUpdateStatusBoot(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["UpdateStatusBoot"]);
        }

        private string GetVersionAppImage(Dictionary<string, dynamic> properties)
        {
            return properties["VersionAppImage"];
        }

        private string GetVersionBootImage(Dictionary<string, dynamic> properties)
        {
            return properties["VersionBootImage"];
        }

        private string GetPackageVersion(Dictionary<string, dynamic> properties)
        {
            return properties["PackageVersion"];
        }

        private DateTime GetPackageDate(Dictionary<string, dynamic> properties)
        {
            // Parsing follows the current culture, so the same date text can fail or give a
            // different date under other culture settings.
            return DateTime.Parse(properties["PackageDate"]);
        }

        private IPAddress GetIP6(Dictionary<string, dynamic> properties)
        {
            return IPAddress.Parse(properties["IP6"]);
        }

        private IPAddress GetIP(Dictionary<string, dynamic> properties)
        {
            return IPAddress.Parse(properties["IP"]);
        }

        /// <summary>
        /// An odd count of hex digits left after removing the colons makes HexStringToBytes throw
        /// ArgumentException.
        /// </summary>
        private PhysicalAddress GetWlanMac(Dictionary<string, dynamic> properties)
        {
            // The colon-separated MAC text is parsed as hex, so "aa:bb" gives two octets.
            return new PhysicalAddress(HexStringToBytes(((string) properties["WlanMac"]).Replace(":", "")));
        }

        private List<MacStrength> GetWlanSignalStrength(Dictionary<string, dynamic> properties)
        {
            // Text that does not fit the pattern is skipped silently, so an empty or unmatched
            // value yields an empty list rather than an error.
            var wlanStrings = (string) properties["WlanSignalStrength"];
            // Matches "MAC=strength" pairs with six two-hex-digit groups, e.g. "00:11:22:33:44:55=70";
            // hex letters a-f are matched in either case.
            var regex = new Regex(@"(([0-9a-fA-F]{2}:){5}[0-9a-fA-F]{2})=([0-9]{1,3})");
            var matches = regex.Matches(wlanStrings);
            var strengths = new List<MacStrength>();
            foreach (Match match in matches)
            {
                // Group 3 holds the strength because group 2 is the repeated inner "xx:" group.
                // The strength is not range-checked, so anything from 0 to 999 passes.
                strengths.Add(new MacStrength
                {
                    Mac = new PhysicalAddress(HexStringToBytes(match.Groups[1].Value.Replace(":", ""))),
                    Strength = int.Parse(match.Groups[3].Value)
                });
            }
            return strengths;
        }

        private ConnectionType GetConnectionType(Dictionary<string, dynamic> properties)
        {
            // Case is ignored, so "usb" gives Usb. IsDefined is needed because TryParse also
            // accepts numbers: "1" gives Ap, but "7" parses to an undeclared value and is rejected
            // here.
            if (Enum.TryParse((string) properties["ConnectionType"], true, out ConnectionType connectionType) &&
                Enum.IsDefined(typeof (ConnectionType), connectionType))
            {
                return connectionType;
            }
            throw new EnumDeserializationException("Error parsing field ConnectionType");
        }

        private int GetDeviceId(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["DeviceId"]);
        }

        private int GetDeviceVariant(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["DeviceVariant"]);
        }

        private string GetDeviceName(Dictionary<string, dynamic> properties)
        {
            // The name arrives as hex-encoded UTF-8, so "56434931" gives bytes 56 43 49 31 and the
            // name "VCI1". Invalid UTF-8 sequences become replacement characters.
            var bytes = HexStringToBytes(properties["DeviceName"]);
            return Encoding.UTF8.GetString(bytes);
        }

        private int GetKl30(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["Kl30"]);
        }

        private int GetKl15(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["Kl15"]);
        }

        private string GetPairingKey(Dictionary<string, dynamic> properties)
        {
            return properties["PairingKey"];
        }

        private string GetPairedTester(Dictionary<string, dynamic> properties)
        {
            return properties["PairedTester"];
        }

        private int GetSerialNumber(Dictionary<string, dynamic> properties)
        {
            return int.Parse(properties["SerialNumber"]);
        }

        private static DeviceStatus GetDeviceStatus(Dictionary<string, dynamic> properties)
        {
            // Follows the same rules as GetConnectionType, so "5" is accepted as Authenticated
            // while an undeclared number throws.
            if (Enum.TryParse((string) properties["DeviceStatus"], true, out DeviceStatus deviceStatus) &&
                Enum.IsDefined(typeof (DeviceStatus), deviceStatus))
            {
                return deviceStatus;
            }
            throw new EnumDeserializationException("Error parsing field DeviceStatus");
        }

        private Dictionary<string, dynamic> ParseProperties(string source)
        {
            var regex = new Regex(@"(\(([a-zA-Z0-9]+)=(.*?)\))");
            var matches = regex.Matches(source);
            Dictionary<string, dynamic> properties = new Dictionary<string, dynamic>();
            foreach (Match match in matches)
            {
                var key = match.Groups[2].Value;
                var val = match.Groups[3].Value;
                // Add throws ArgumentException when a key repeats, so a duplicated property makes
                // the parse fail.
                properties.Add(key, val);
            }
            return properties;
        }

        /// <summary>
        /// Converts a hex string to corresponding bytes. Format should be XXXX (X=hex nibble).
        /// </summary>
        /// <param name="hexString">String to convert, format XXXX (X=hex nibble).</param>
        /// <returns>Hex string as byte</returns>
        public static byte[] HexStringToBytes(string hexString)
        {
            // Each pair of characters becomes one byte in base 16, so "0A1f" gives 0x0A then 0x1F.
            // An empty string gives an empty array, and a non-hex pair throws FormatException.
            if (hexString == null)
                throw new ArgumentNullException("hexString");
            if (hexString.Length % 2 != 0)
                throw new ArgumentException("hexString must have an even length", "hexString");
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                string currentHex = hexString.Substring(i * 2, 2);
                bytes[i] = Convert.ToByte(currentHex, 16);
            }
            return bytes;
        }

        /// <summary>
        /// Drops text before the first "(" and after the last ")", so "hdr(A=1)(B=2)tail" becomes
        /// "(A=1)(B=2)". Without any "(", Substring(-1) throws ArgumentOutOfRangeException. With a
        /// "(" but no ")", the result is empty.
        /// </summary>
        private string Cleanup(string source)
        {
            source = source.Substring(source.IndexOf("(", StringComparison.Ordinal));
            source = source.Substring(0, source.LastIndexOf(")", StringComparison.Ordinal) + 1);
            return source;
        }
    }
}
