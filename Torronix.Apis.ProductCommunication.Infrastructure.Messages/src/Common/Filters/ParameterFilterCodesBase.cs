namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Filters
{
	/// <summary>
	/// Provides the parameter filter codes metadata.
	/// </summary>
	internal abstract class ParameterFilterCodesBase
	{
		/// <summary>
		/// The filter is stored as an untyped object, and subclasses fix its type.
		/// </summary>
		protected ParameterFilterCodesBase(object filter)
		{
			this.filter = filter;
		}

		/// <summary>
		/// The filter.
		/// </summary>
		protected object filter;
	}
}
