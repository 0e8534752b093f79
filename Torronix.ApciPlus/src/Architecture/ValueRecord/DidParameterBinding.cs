/*
 * Binds a parameter to a data identifier of the nodes running one MSW, as the online storage sends
 * it: the identifier, its size and byte order, and the access levels for reading and writing.
 */
using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Reads go only through the data identifier, so both read access type properties are fixed to
    /// Did, while the write access types come from the constructor.
    /// </summary>
    [Serializable]
    internal class DidParameterBinding : IParameterBinding, IDIDParameterBinding
    {
        public DidParameterBinding(string parameterCode, string msw, ushort dataIdentifier, uint didDataSize, bool isBigEndian,
                                   byte readAccessLevel, byte readWriteAccessLevel, ParameterAccessType writeAccessTypes)
        {
            ParameterCode = parameterCode;
            Msw = msw;
            DataIdentifier = dataIdentifier;
            DidDataSize = didDataSize;
            IsBigEndian = isBigEndian;
            ReadAccessLevel = readAccessLevel;
            ReadWriteAccessLevel = readWriteAccessLevel;
            WriteAccessTypes = writeAccessTypes;
        }

        public ParameterAccessType CurrentReadAccessType => ParameterAccessType.Did;

        public ParameterAccessType ReadAccessTypes => ParameterAccessType.Did;

        public ParameterAccessType WriteAccessTypes { get; }

        public string ParameterCode { get; }

        public string Msw { get; }

        /// <summary>
        /// This is the only settable member, so it is not a constructor argument and Clone must
        /// copy it separately.
        /// </summary>
        public string DisplayCondition { get; set; }

        public ushort DataIdentifier { get; }

        public uint DidDataSize { get; }

        public bool IsBigEndian { get; }

        public byte ReadAccessLevel { get; }

        public byte ReadWriteAccessLevel { get; }

        public IAddressParameterBinding GetAddressBinding()
        {
            // A DID binding has no address, so the address view is null while GetDIDBinding
            // returns this same instance.
            return null;
        }

        public IDIDParameterBinding GetDIDBinding()
        {
            return this;
        }

        /// <summary>
        /// The untyped interface clone forwards to the typed Clone, so both produce the same copy.
        /// </summary>
        object IParameterBinding.Clone()
        {
            return Clone();
        }

        public IDIDParameterBinding Clone()
        {
            // Rebuilds the binding from every constructor value and then copies DisplayCondition;
            // without the initializer the copy would lose it.
            return new DidParameterBinding(ParameterCode, Msw, DataIdentifier, DidDataSize, IsBigEndian, ReadAccessLevel, ReadWriteAccessLevel, WriteAccessTypes)
            {
                DisplayCondition = DisplayCondition
            };
        }

        public bool Equals(IParameterBinding other)
        {
            // Only code, MSW and data identifier are compared, so bindings that differ just in
            // size, byte order or access levels are equal. When other has no DID view, the
            // null-conditional gives null, which never equals DataIdentifier, so the result is
            // false.
            return other != null && ParameterCode == other.ParameterCode && Msw == other.Msw &&
                   other.GetDIDBinding()?.DataIdentifier == DataIdentifier;
        }
    }
}
