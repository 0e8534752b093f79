/*
 * Adds a serial number to Module's type and part number, extending ToString with an "SN:" suffix
 * and extending equality and hashing with the serial.
 */
using System;

namespace Torronix.Apis.Domain.Products
{
    public abstract class HardwareModule : Module
    {
        public string SerialNumber { get; }

        protected HardwareModule(ModuleType type, string partNumber, string serialNumber)
            : base(type, partNumber)
        {
            SerialNumber = serialNumber;
        }

        public override string ToString()
        {
            return base.ToString() + " SN:" + SerialNumber;
        }

        /// <summary>
        /// The base comparison also requires the same concrete type, so hardware modules of
        /// different subclasses never match, even with equal serials.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as HardwareModule;
            if (other == null)
            {
                return false;
            }

            return base.Equals(obj) && string.Equals(SerialNumber, other.SerialNumber);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
            }
        }
    }
}
