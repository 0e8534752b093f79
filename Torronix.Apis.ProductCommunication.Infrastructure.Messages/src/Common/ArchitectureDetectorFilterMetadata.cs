/*
 * Holds architecture detector filter settings: a list of prefixes and two flags, set once by the
 * constructor and only read afterwards. The list is kept as passed, not copied.
 */
using System.Collections.Generic;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	internal sealed class ArchitectureDetectorFilterMetadata
	{
		public ArchitectureDetectorFilterMetadata(IList<uint> canIdPrefixes, bool executeInParallel, bool useAutoBaud)
		{
			CanIdPrefixes = canIdPrefixes;
			ExecuteInParallel = executeInParallel;
			UseAutoBaud = useAutoBaud;
		}

		public IList<uint> CanIdPrefixes { get; }
		public bool ExecuteInParallel { get; }
		public bool UseAutoBaud { get; }

	}
}
