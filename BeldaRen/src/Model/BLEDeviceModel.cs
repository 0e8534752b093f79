/*
 * Two parts live here. The first is a way to attach display text to enum members and read it back:
 * GetStringValue looks up the member's field and returns its StringValueAttribute text, or the
 * member name if there is no attribute. The second is BLEDeviceModel, which holds what one
 * Bluetooth device reports. That covers scan identity, signal strength and state, plus pressure,
 * temperature and battery readings, all kept as strings with their unit texts, and a list of
 * manufacturer data entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BeldaRen.Model
{
    public class StringValueAttribute : System.Attribute
    {
        public string Value { get; }

        public StringValueAttribute(string value)
        {
            Value = value;
        }
    }

    public static class EnumExtensions
    {
        public static string GetStringValue(this Enum value)
        {
            // The value must name a single defined member, because GetField is looked up by
            // value.ToString(). With no attribute, the as-cast yields null and ?? falls back to
            // the name, so an untagged member returns its own name.
            return (Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(StringValueAttribute)) as StringValueAttribute)?.Value ?? value.ToString();
        }
    }

    public class BLEDeviceModel
    {
        public string NameColor { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Alias { get; set; }
        public string BondState { get; set; }
        public string Type { get; set; }
        public int Rssi { get; set; }
        public string State { get; set; }
        public string StateColor { get; set; }

        public string Pressure { get; set; }
        public string PreUnitTxt { get; set; }
        public string Temperature { get; set; }
        public string TemUnitTxt { get; set; }
        public string Battery { get; set; }
        public List<Manufacturer> _Manufacturer { get; set; }
    }

    public class Manufacturer
    {
        public string Data { get; set; }
        public string Type { get; set; }
    }
}
