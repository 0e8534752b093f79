/*
 * A response that also serves as ITrafficRequestResults. It holds a bus-quiet flag and a map from
 * integer keys to message counts.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587
{
	internal class J1587TrafficResponse : ResponseBase, ITrafficRequestResults
	{
		public bool BusQuiet { get; }

		public Dictionary<int, uint> MidsWithMessageCount { get; }

		/// <summary>
		/// The map comes first and the flag second. The dictionary is stored as passed, so later
		/// changes by the caller show through.
		/// </summary>
		internal J1587TrafficResponse(Dictionary<int, uint> talkingMids, bool busQuiet)
		{
			BusQuiet = busQuiet;
			MidsWithMessageCount = talkingMids;
		}
	}
}
