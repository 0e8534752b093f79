using System.Collections.Generic;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Represents the results from the programming process
	/// </summary>
	/// <seealso cref="Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.IProgrammingResults" />
	/// <seealso cref="System.Collections.Generic.IEnumerable{Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ISoftwareDownloadNodeResult}" />
	public interface ISoftwareDownloadResults : IProgrammingResults
	{
		/// <summary>
		/// Represents the results from the boot-loader node programming.
		/// </summary>
		IProgrammingResults BootloaderResults { get; }
	}
}
