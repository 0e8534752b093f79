/*
 * Holds one MIDCache per MID in a 256-slot array and forwards each read or write to the slot named
 * by the parameter's uchMIDNumber. MID 0 means all: SetProperties and SetMode with 0 store
 * defaults and push them to every existing cache in slots 1 to 255, while Clear and Free with 0
 * reach all caches. A cache is created on first write or on its first per-MID setting and copies
 * the stored defaults at that moment. Dispose destroys every cache.
 */
using System;

namespace Torronix.ApciPlus.ApciWrapper.Cache
{
	internal class ParameterCache : IDisposable
	{
		private readonly MIDCache?[] m_pMIDCache = new MIDCache?[0x100];

		private ApciDef.CacheProperties m_properties = new ApciDef.CacheProperties { uchFrameSize = MIDCache.APCI_CACHEFRAMESIZE_STANDARD };
		private byte m_uchMode;

		public void Dispose()
		{
			DestroyAllMIDCaches();
		}

		public bool IsCacheOn(byte mid)
		{
			if (null != m_pMIDCache[mid])
			{
				return (m_pMIDCache[mid]?.IsCacheOn() ?? false);
			}

			// A MID without its own cache reports the default mode.
			return (m_uchMode == MIDCache.APCI_CACHEMODE_ON);
		}

		public void SetProperties(byte mid, ApciDef.CacheProperties cacheProperties)
		{
			if (mid == 0)
			{
				m_properties = cacheProperties;

				for (ushort i = 1; i < 0x100; ++i)
				{
					if (null != m_pMIDCache[i])
					{
						m_pMIDCache[i]?.SetProperties(cacheProperties);
					}
				}
			}
			else
			{
				// A per-MID value lasts only until the next call with 0, which overwrites it in
				// every existing cache.
				CreateMIDCacheIfNotExists(mid);
				m_pMIDCache[mid]?.SetProperties(cacheProperties);
			}
		}

		public void SetMode(byte mid, byte mode)
		{
			if (mid == 0)
			{
				m_uchMode = mode;

				for (ushort i = 1; i < 0x100; ++i)
				{
					if (null != m_pMIDCache[i])
					{
						m_pMIDCache[i]?.SetMode(mode);
					}
				}
			}
			else
			{
				CreateMIDCacheIfNotExists(mid);
				m_pMIDCache[mid]?.SetMode(mode);
			}
		}

		public void Clear(byte mid)
		{
			if (mid == 0)
			{
				for (ushort i = 1; i < 0x100; ++i)
				{
					if (null != m_pMIDCache[i])
					{
						m_pMIDCache[i]?.Clear();
					}
				}
			}
			else
			{
				if (null != m_pMIDCache[mid])
				{
					m_pMIDCache[mid]?.Clear();
				}
			}
		}

		/// <summary>
		/// Free drops the caches and their trees, whereas Clear keeps them and only marks their
		/// bytes uncached.
		/// </summary>
		public void Free(byte mid)
		{
			if (mid == 0)
			{
				DestroyAllMIDCaches();
			}
			else
			{
				DestroyMIDCache(mid);
			}
		}

		public void AddData(ApciDb.DescrambledParameterStruct parStruct, ushort dataLength, byte[] data)
		{
			var mid = parStruct.uchMIDNumber;
			CreateMIDCacheIfNotExists(mid);
			m_pMIDCache[mid]?.AddData(parStruct, dataLength, data);
		}

		private void CreateMIDCacheIfNotExists(byte mid)
		{
			if (null == m_pMIDCache[mid])
			{
				CreateMIDCache(mid);
			}
		}

		private void CreateMIDCache(byte mid)
		{
			m_pMIDCache[mid] = new MIDCache(mid);
			m_pMIDCache[mid]?.SetProperties(m_properties);
			m_pMIDCache[mid]?.SetMode(m_uchMode);
		}

		public bool GetDataAndOrLength(ApciDb.DescrambledParameterStruct parStruct, out ushort dataLength, byte[] puchBuffer)
		{
			var mid = parStruct.uchMIDNumber;
			// With no cache for this MID, the read length comes from the default properties and
			// the result is false.
			if (null == m_pMIDCache[mid])
			{
				dataLength = MIDCache.GetLengthWithNoMap(m_properties, parStruct);
				return false;
			}

			return m_pMIDCache[mid].GetDataAndOrLength(parStruct, out dataLength, puchBuffer);
		}

		private void DestroyMIDCache(byte mid)
		{
			if (null != m_pMIDCache[mid])
			{
				m_pMIDCache[mid]?.Finialize();
				m_pMIDCache[mid] = null;
			}
		}

		private void DestroyAllMIDCaches()
		{
			for (ushort i = 0; i < 0x100; ++i)
			{
				DestroyMIDCache((byte) i);
			}
		}
	}
}
