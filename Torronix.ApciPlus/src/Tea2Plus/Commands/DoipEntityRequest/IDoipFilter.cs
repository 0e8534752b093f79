/*
 * Filter carrying raw bytes, tagged by FilterType as either VIN or EID filter data.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest
{
	internal enum FilterType
	{
		VinFilter,
		EidFilter
	}

	internal interface IDoipFilter
	{
		Byte[] FilterData { get; }
		FilterType FilterType { get; }
	}
}
