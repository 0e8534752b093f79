using System;
using System.Collections.Generic;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Represents the result of the programming process
	/// </summary>
	public interface IProgrammingResult
	{
		/// <summary>
		/// Gets the exceptions thrown during the programming process.
		/// </summary>
		IEnumerable<Exception> Exceptions { get; }
	}
}
