using System;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Represent the results from the software download for a specific node.
	/// </summary>
	public interface ISoftwareDownloadNodeResult : INodable
	{
		/// <summary>
		/// Gets the exception thrown under programming.
		/// </summary>
		Exception Exception { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is aborted.
		/// </summary>
		bool IsAborted { get; }
	}
}
