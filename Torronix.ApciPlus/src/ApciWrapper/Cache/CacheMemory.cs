/*
 * Common contract for the page-level leaf store and the tree node, so a node can keep either kind
 * in one child array.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.ApciWrapper.Cache
{
	internal abstract class CacheMemory
	{
		public abstract void Clear();

		public abstract void AddData(uint ulAddress, List<byte> data);
		public abstract bool GetData(uint ulAddress, ushort usDataLength, out List<byte> dataToFill);

		public abstract void Finialize();
	}
}
