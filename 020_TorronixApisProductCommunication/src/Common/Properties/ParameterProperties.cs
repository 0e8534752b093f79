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
        /// The parameter communication should all information about an parameter.
        /// </summary>
        All = SampleValue | MinMaxRawValue | Unit | Enumerations | LowLevelInformation
    }
}
