/*
 * Decodes all four lamps from the same two-byte buffer, with each lamp reading its own bit pair,
 * and keeps a copy of those two bytes.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939Lamps : IJ1939Lamps
    {
        public J1939Lamps(byte[] data)
        {
            MalfunctionIndicatorLamp = new MalfunctionIndicatorLamp(data);
            AmberWarningLamp = new WarningLamp(data);
            RedStopLamp = new StopLamp(data);
            ProtectLamp = new ProtectLamp(data);

            // Requires data to hold at least two bytes. Copying keeps Data unchanged if the caller
            // later alters the input array.
            Data = new byte[2];
            Data[0] = data[0];
            Data[1] = data[1];
        }

        public IJ1939Lamp MalfunctionIndicatorLamp { get; }

        public IJ1939Lamp AmberWarningLamp { get; }

        public IJ1939Lamp RedStopLamp { get; }

        public IJ1939Lamp ProtectLamp { get; }
        public byte[] Data { get; }
    }
}
