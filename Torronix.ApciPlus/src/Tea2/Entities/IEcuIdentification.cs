/*
 * ECU identification result: components, serial number, make, raw hardware and software info,
 * exceptions and a date.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2.Entities
{
	public interface IEcuIdentification
	{
		IComponents Components { get; }
		string SerialNumber { get; }
		string Make { get; }
		string RawHwInfo { get; }
		string RawSwInfo { get; }
		List<Exception> Exceptions { get; }
		DateTime Date { get; }
	}
}
