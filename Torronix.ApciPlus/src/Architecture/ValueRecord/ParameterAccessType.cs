using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// The Types of parameter access to a parameter.
    /// </summary>
    [Flags]
    [Serializable]
    public enum ParameterAccessType
    {
        /// <summary>
        /// No access
        /// </summary>
        NoAccess = 0x0,
        /// <summary>
        /// Address parameter access
        /// </summary>
        AddressParameter = 0x1,
        /// <summary>
        /// DID parameter access
        /// </summary>
        DIDParameter = 0x2,

        /// <summary>
        /// Other names of AddressParameter and DIDParameter.
        /// </summary>
        Address = AddressParameter,
        Did = DIDParameter,
    }
}
