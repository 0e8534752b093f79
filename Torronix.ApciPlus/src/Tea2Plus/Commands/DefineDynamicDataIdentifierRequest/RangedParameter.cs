/*
 * Describes a byte range inside a parameter for a dynamically defined data identifier and checks
 * it against the parameter's binding. The three-argument constructor validates an offset and size
 * given by the caller; the one-argument constructor takes offset 0 and the binding's whole size. A
 * DID binding is checked before an address binding, so a parameter with both is always treated as
 * a DID parameter, and one with neither throws.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DefineDynamicDataIdentifierRequest
{
    public class RangedParameter : IRangedParameter
    {
        private readonly Tea2PlusParameter parameter;

        private readonly uint offset;

        private readonly uint dataSize;

        public RangedParameter(Tea2PlusParameter parameter, uint offset, uint dataSize)
        {
            this.parameter = parameter;
            this.offset = offset;
            this.dataSize = dataSize;

            // The fields are assigned before validation because every check, including the error
            // messages, reads them.
            this.ValidateInputData();
        }

        public RangedParameter(Tea2PlusParameter parameter)
        {
            this.parameter = parameter;
            this.offset = 0;
            // This path only checks that a DID size fits in a byte; the offset and size rules of
            // ValidateInputData are not applied here.
            this.dataSize = this.ValidateRangeForParameter();
        }

        /// <summary>
        ///     Validate the input constructors
        /// </summary>
        private void ValidateInputData()
        {
            if (this.parameter.ParameterBinding.GetDIDBinding() != null)
            {
                this.ValidateDidInRange();
            }
            else if (this.parameter.ParameterBinding.GetAddressBinding() != null)
            {
                this.ValidateMemoryInRange();
            }
            else
            {
                throw new ArgumentException("Parameter must contain binding");
            }
        }

        private void ValidateMemoryInRange()
        {
            // Memory ranges have no limit on offset or size alone; only offset plus size must fit
            // in the range. Example: range size 16, offset 8, size 8 passes; size 9 throws.
            if (this.parameter.ParameterBinding.GetAddressBinding().MemoryRange.Size < this.dataSize + this.offset)
            {
                this.ThrowInvalidoperationException();
            }
        }

        private void ValidateDidInRange()
        {
            // DID checks run in order: offset 0 to 254, size 1 to 255, then the total. Example:
            // DID size 10, offset 4, size 6 passes (10 ≤ 10); size 7 gives 11 and throws.
            this.ValidateOffsetWithinMaxRange();
            this.ValidateDataSizeSmalerThanByteMax();

            if (this.parameter.ParameterBinding.GetDIDBinding().DidDataSize < this.dataSize + this.offset)
            {
                this.ThrowInvalidoperationException();
            }
        }

        private void ValidateOffsetWithinMaxRange()
        {
            if (this.offset > byte.MaxValue - 1)
            {
                throw new ArgumentException(
                    string.Format("Offset must be in range 0 - 254 for Did parameter. Added offset: {0}", this.offset));
            }
        }

        private void ValidateDataSizeSmalerThanByteMax()
        {
            // dataSize is unsigned, so the lower check only catches 0.
            if (this.dataSize < 0x01 || this.dataSize > byte.MaxValue)
            {
                throw new ArgumentException(
                    string.Format(
                        "DataSize must be in range 1 - 255 for Did parameter. Added offset: {0}",
                        this.dataSize));
            }
        }

        private uint ValidateRangeForParameter()
        {
            if (this.parameter.ParameterBinding.GetDIDBinding() != null)
            {
                if (this.parameter.ParameterBinding.GetDIDBinding().DidDataSize > byte.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("DidDataSize", "Max size is 255");
                }

                return this.parameter.ParameterBinding.GetDIDBinding().DidDataSize;
            }

            if (this.parameter.ParameterBinding.GetAddressBinding() != null)
            {
                return this.parameter.ParameterBinding.GetAddressBinding().MemoryRange.Size;
            }

            throw new ArgumentException("Parameter must contain binding");
        }

        /// <summary>
        /// Throws ArgumentException with the size, offset and parameter text in the message.
        /// </summary>
        private void ThrowInvalidoperationException()
        {
            throw new ArgumentException(
                string.Format(
                    "DataSize: {0} and Offset: {1} is out of range for parameter {2}",
                    this.dataSize,
                    this.offset,
                    this.parameter));
        }

        /// <summary>
        ///     Provides the parameter
        /// </summary>
        public ITea2PlusParameter Parameter => this.parameter;

        /// <summary>
        ///     Gives the application offset value
        /// </summary>
        public uint Offset => this.offset;

        /// <summary>
        ///     Gives the application requested data size
        /// </summary>
        public uint DataSize => this.dataSize;
        
        public override string ToString()
        {
            return string.Format("Parameter:{0}, Offset:{1}, Size{2}", this.parameter, this.offset, this.dataSize);
        }
    }
}
