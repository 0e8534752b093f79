/*
 * Carries one ParameterProperties flags value fixed at construction. Its getter is internal, so
 * only this assembly reads it.
 */
namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties
{
	internal sealed class ParameterReaderPropertyMetadata
	{
	    public ParameterReaderPropertyMetadata(ParameterProperties properties)
		{
			ParameterProperties = properties;
		}

		internal ParameterProperties ParameterProperties { get; }
	}
}
