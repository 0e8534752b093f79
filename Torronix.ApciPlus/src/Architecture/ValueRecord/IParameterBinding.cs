using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
   /// <summary>
   /// Describes how to read or write a parameter.
   /// </summary>
    /// <remarks>
    /// An object of this class is readonly and is added to the valuerecord in the IValueRecord.Definition. An object
    /// can be reused over a wide range or valuerecords in the same record-tree.
    /// </remarks>
    public interface IParameterBinding : IEquatable<IParameterBinding>
    {
        /// <summary>
        /// Gets The read access type for the parameter provided in the binding.
        /// </summary>
        ParameterAccessType CurrentReadAccessType { get; }
        /// <summary>
        /// Gets The allowed type of read access provided in the binding.
        /// </summary>
        ParameterAccessType ReadAccessTypes { get; }
        /// <summary>
        /// Gets The type of write access provided in the binding.
        /// </summary>
        ParameterAccessType WriteAccessTypes { get; }
        /// <summary>
        /// Gets The parameter code from the binding dboject.
        /// </summary>
        string ParameterCode { get; }
        /// <summary>
        /// Get read write access level.
        /// </summary>
        string Msw { get; }

        /// <summary>
        /// Gets and sets Display Condition.
        /// </summary>
        string DisplayCondition { get; set; }
       /// <summary>
       /// Returns the address-based binding. It is used when the access type includes
       /// AddressParameter.
       /// </summary>
       IAddressParameterBinding GetAddressBinding();
        /// <summary>
        /// Returns the binding by data identifier. It is used when the access type includes
        /// DIDParameter.
        /// </summary>
        IDIDParameterBinding GetDIDBinding();

        /// <summary>
        /// Create a new clone of the IParameterBinding
        /// </summary>
        /// <returns>A new clone</returns>
        object Clone();

    }

}
