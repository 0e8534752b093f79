// Stands in for the vehicle's stored data: its chassis id, ECUs, part numbers, faults, parameter values and routines, read from Data/vehicle.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Vehicle
{
    public class VehicleData
    {
        public string Vin { get; set; }
        public string ChassisId { get; set; }
        public BusData Can { get; set; } = new BusData { Channel = 1, BaudKbit = 500 };
        public BusData J1939 { get; set; } = new BusData { Channel = 2, BaudKbit = 250 };
        public DongleData Dongle { get; set; } = new DongleData();
        public List<EcuData> Ecus { get; set; } = new List<EcuData>();

        public static VehicleData Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
            return JsonSerializer.Deserialize<VehicleData>(File.ReadAllText(path), options);
        }
    }

    /// <summary>Which dongle CAN channel a vehicle bus is on, and its speed.</summary>
    public class BusData
    {
        public int Channel { get; set; }
        public int BaudKbit { get; set; }
    }

    public class DongleData
    {
        public string SerialNumber { get; set; } = "100000";
        public string Name { get; set; } = "Vocom II";
        public string Firmware { get; set; } = "2.0.0";
        public int Variant { get; set; } = 3;
    }

    public class EcuData
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string NodeName { get; set; }
        public string SecurityConstant { get; set; }
        public string DataPartNumber { get; set; }
        /// <summary>The chassis id this ECU holds when it is not the vehicle's (an ECU moved from another vehicle).</summary>
        public string ChassisId { get; set; }
        public int? J1939Address { get; set; }
        public Dictionary<string, string> Identification { get; set; } = new Dictionary<string, string>();
        public List<FaultData> Faults { get; set; } = new List<FaultData>();
        public List<J1939FaultData> J1939Faults { get; set; } = new List<J1939FaultData>();
        public List<ParameterData> Parameters { get; set; } = new List<ParameterData>();
        public List<RoutineData> Routines { get; set; } = new List<RoutineData>();
    }

    public class FaultData
    {
        public string Dtc { get; set; }
        public string Status { get; set; }
        /// <summary>The DTC severity byte (ISO 14229-1: 20 maintenance only, 40 check at next halt, 80 check immediately), or none.</summary>
        public string Severity { get; set; }
        public int? Occurrences { get; set; }
        public DateTimeOffset? FirstFailed { get; set; }
        public DateTimeOffset? LastFailed { get; set; }

        /// <summary>The three DTC bytes of UDS: the SAE J2012 code in two bytes (P/C/B/U in the top bits) and failure type 00.</summary>
        public byte[] Bytes()
        {
            int letter = "PCBU".IndexOf(char.ToUpperInvariant(Dtc[0]));
            int code = Convert.ToInt32(Dtc.Substring(1, 4), 16);
            int value = (letter << 14) | code;
            return new[] { (byte)(value >> 8), (byte)value, (byte)0x00 };
        }
    }

    public class J1939FaultData
    {
        public int Spn { get; set; }
        public int Fmi { get; set; }
        public int Oc { get; set; }
        public string State { get; set; }
    }

    public class ParameterData
    {
        public string Did { get; set; }
        public string Value { get; set; }
        public long? Min { get; set; }
        public long? Max { get; set; }
    }

    public class RoutineData
    {
        public string Id { get; set; }
        public int Seconds { get; set; }
        public string Start { get; set; }
        public string Input { get; set; }
        public string Result { get; set; }
        public List<MonitorData> Monitor { get; set; } = new List<MonitorData>();
    }

    public class MonitorData
    {
        public string Did { get; set; }
        public long To { get; set; }
    }

    public static class Hex
    {
        public static byte[] Parse(string hex) => Convert.FromHexString(hex ?? string.Empty);

        public static ushort Id(string hex) => Convert.ToUInt16(hex, 16);

        public static string Of(IEnumerable<byte> bytes) => string.Join(" ", bytes.Select(b => b.ToString("X2")));
    }
}
