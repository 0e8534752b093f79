/*
 * Builds identification entities from raw response bytes. Each Create method passes the caller's
 * cursor by reference to the entity constructor, so when several fields are read in turn the
 * caller sees however far that constructor moved it. The Set methods take a start offset by value
 * and leave the caller's position alone. An instance holds one EcuIdentification, which Clear
 * replaces as a whole.
 */
using System.Text;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest
{
    /// <summary>
    /// Only methods used by SystemApi
    /// </summary>
    internal class VehicleAndEcuIdentification
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VehicleAndEcuIdentification()
        {
            ECUIdentification = new EcuIdentification();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public VehicleAndEcuIdentification(EcuIdentification identification)
        {
            ECUIdentification = identification;
        }

        /// <summary>
        /// ISO-8859-1 maps each byte to the char with the same value, so the five-byte marker check
        /// below compares bytes exactly.
        /// </summary>
        public static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");

        public static IHardwareComponents CreateFromHWIdentification(byte[] data, ref int index)
        {
            IHardwareComponents component;

            // Reads five bytes from index without moving it, so whichever constructor is chosen
            // starts at the same position. If fewer than five bytes remain, GetString throws
            // ArgumentOutOfRangeException.
            if (IsoLatin1.GetString(data, index, 5) == "TEA2+")
            {
                component = new Tea2PlusHardwareComponents(data, ref index);
            }
            else
            {
                component = new LegacyHardwareComponents(data, ref index);
            }
            return component;
        }

        public static ApplicationComponents CreateFromApplicationIdentification(byte[] data, ref int index, ModuleType[] validModules)
        {
            return new ApplicationComponents(data, ref index, validModules);
        }

        public static ApplicationComponents SetMessageDataApplicationIdentification(byte[] data, int start)
        {
            return new ApplicationComponents(data, start);
        }


        public static VehicleIdentificationNumber CreateFromVIN(byte[] data, ref int index)
        {
            return new VehicleIdentificationNumber(data, ref index);
        }

        public static VehicleIdentificationNumber SetDataFromVIN(byte[] data, int start)
        {
            return new VehicleIdentificationNumber(data, start);
        }

        public static ChassisIdentification CreateFromChassisIdentification(byte[] data, ref int index)
        {
            return new ChassisIdentification(data, ref index);
        }

        public static NodeName CreatFromSystemNameOrEngineType(byte[] data, ref int index)
        {
            return new NodeName(data, ref index);
        }

        public EcuIdentification ECUIdentification { get; private set; }

        public bool CheckTea2Plus { get; set; }

		public void Clear()
        {
            // A new instance is assigned rather than the old one being changed, so a reference
            // taken earlier from ECUIdentification keeps its data.
            ECUIdentification = new EcuIdentification();
        }

        private static ushort GetDid(byte[] data, ref int index)
        {
            return (ushort) ((data[index++] << 8) + data[index++]);
        }
    }
}
