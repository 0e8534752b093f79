namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Filters
{
	/// <summary>
	/// Provides the ECU filter metadata.
	/// </summary>
	internal abstract class NodeFilterMetadataBase
	{
		/// <summary>
		/// The filter is stored as an untyped object, and subclasses fix its type.
		/// </summary>
		protected NodeFilterMetadataBase(object filter)
		{
			this.filter = filter;
		}

		/// <summary>
		/// The filter.
		/// </summary>
		protected object filter;
	}
}
