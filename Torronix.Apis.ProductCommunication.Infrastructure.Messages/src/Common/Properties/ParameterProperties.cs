using System;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties
{
	/// <summary>
	/// Indicates what type of information that should be included in parameter communication.
	/// </summary>
	[Flags]
	public enum ParameterProperties
    {
		/// <summary>
		/// The parameter communication should SampleValue of a parameter.
		/// </summary>
		SampleValue = 1,

		/// <summary>
		/// The parameter communication should MinRawValue and MaxRawValue of a parameter.
		/// </summary>
		MinMaxRawValue = 2,

		/// <summary>
		/// The parameter communication should Unit of a parameter.
		/// </summary>
		Unit = 4,

		/// <summary>
		/// The parameter communication should Enumerations of a parameter.
		/// </summary>
		Enumerations = 8,

		/// <summary>
		/// The parameter communication should LowLevelInformation of a parameter.
		/// </summary>
		LowLevelInformation = 16,

		/// <summary>
		/// The parameter communication should include no extra information about an parameter.
		/// </summary>
		None = 0,

		/// <summary>
		/// How the ISO 15765 adapters read the parameters.
		/// </summary>
		NoFaultResolving = 1 << 5,
		ForceReading = 1 << 6,
		GroupRead = 1 << 7,
		ReadOnlyFromCache = 1 << 8,
		ForThesePropertiesOnly = 1 << 9,

		/// <summary>
		/// How the J1587 adapters read the parameters.
		/// </summary>
		ProcessAlarms = 1 << 10,
		Force = 1 << 11,
		OverrideSafety = 1 << 12,
		Simulate = 1 << 13,
		Default = 1 << 14,

		/// <summary>
		/// What the requests of the schedulers and the application read the parameters for.
		/// </summary>
		Value = 1 << 15,
		ParameterValue = 1 << 16,
		ReadSingle = 1 << 17,
		IdentificationNumber = 1 << 18,
		PartNumber = 1 << 19,
		ApciParameterProperties = 1 << 20,
		ReadFromVehicle = 1 << 21,
		Fix = 1 << 22,
		Label = 1 << 23,
		NodeStates = 1 << 24,
		IncludeInformation = 1 << 25,
		TranslateValue = 1 << 26,

		/// <summary>
		/// The parameter communication should include no extra information about an parameter.
		/// </summary>
		DoNotIncludeProperties = None,

        /// <summary>
        /// The parameter communication should all information about an parameter.
        /// </summary>
        All = SampleValue | MinMaxRawValue | Unit | Enumerations | LowLevelInformation
    }
}
