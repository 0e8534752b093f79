/*
 * Hardware component data as raw message bytes, a Tea2Plus flag, text form and exception.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
	public interface IHardwareComponents
	{
		bool IsTea2Plus { get; }
		byte[] MessageData { get; }
		string ToString();
		Exception Exception { get; }
	}
}
