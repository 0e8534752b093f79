/*
 * Indexable, enumerable component collection with filtering by module type, a shared exception
 * list, and add methods for plain components and CSWs with subcomponents.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2.Entities
{
	public interface IComponents : IEnumerable<IComponent>
	{
		List<IComponent> GetSameModuleType(ModuleType moduleType);

		IComponent this[int index] { get; }
		int Count { get; }

		List<Exception> Exceptions { get; }

		void AddCsw(string pn, string caption, IComponent[] subCsws);
		void Add(ModuleType type, string caption, string s);
		void Add(ModuleType moduleType, string caption, string partnumber, string issue);
	}
}
