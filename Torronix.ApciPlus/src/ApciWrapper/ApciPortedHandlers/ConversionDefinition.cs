/*
 * How the bytes of a PID or PPID reply become a value: the format (0 and 2 numeric, 1 text), and
 * for numeric values the sign and the scaling ((raw + PreOffset) * Resolution + Offset, inverted
 * when IsInverted), taken from the PID's or PPID's database description.
 */
namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
    internal class ConversionDefinition
    {
        public ConversionDefinition(ApciDb.PIDStruct pidStruct)
            : this(pidStruct.bFormat, pidStruct.uchSigned, pidStruct.fPreOffset, pidStruct.fResolution, pidStruct.fOffset, pidStruct.uchInvert)
        {
        }

        public ConversionDefinition(ApciDb.PPIDStruct ppidStruct)
            : this(ppidStruct.bFormat, ppidStruct.uchSigned, ppidStruct.fPreOffset, ppidStruct.fResolution, ppidStruct.fOffset, ppidStruct.uchInvert)
        {
        }

        private ConversionDefinition(byte format, byte signed, float preOffset, float resolution, float offset, byte invert)
        {
            Format = format;
            IsSigned = signed != 0;
            PreOffset = preOffset;
            Resolution = resolution;
            Offset = offset;
            IsInverted = invert != 0;
        }

        public byte Format { get; }

        public bool IsSigned { get; }

        public double PreOffset { get; }

        public double Resolution { get; }

        public double Offset { get; }

        public bool IsInverted { get; }
    }
}
