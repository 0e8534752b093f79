/*
 * One identified component: part number, issue, module type, caption and any exception.
 */
using System;

namespace Torronix.ApciPlus.Tea2.Entities
{
	public interface IComponent
	{
		string PartNumber { get; }
		string Issue { get; }
		ModuleType ModuleType { get; }
		string Caption { get; }
		Exception Exception { get; }
	}
}
