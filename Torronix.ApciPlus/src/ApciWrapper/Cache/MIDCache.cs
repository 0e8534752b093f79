/*
 * Keeps one MID's cache as three lazily built address trees chosen by area number: below 0xFE is
 * EEPROM with 16-bit addresses, 0xFE is FLASH and any other number is RAM, both with 24-bit
 * addresses. AddData stores a read result in the matching tree. GetDataAndOrLength returns cached
 * bytes or, on a miss, the number of bytes worth reading: the parameter length rounded up to whole
 * frame payloads and, for EEPROM, kept inside its checksum block. The mode is stored and reported,
 * but neither method checks it.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers;

#pragma warning disable 169
#pragma warning disable 414

namespace Torronix.ApciPlus.ApciWrapper.Cache
{
	internal class MIDCache
	{
		/// <summary>
		/// Subtracted from uchFrameSize to give the data bytes one frame carries; with the standard
		/// 21 that is 15.
		/// </summary>
		private const byte FRAME_OVERHEAD = 6;

		public const int APCI_CACHEMODE_OFF = 0x00000000;
		public const int APCI_CACHEMODE_ON = 0x00000001;
		public const int APCI_CACHEMETHOD_SIMPLE = 0x00000000;
		public const int APCI_CACHEFRAMESIZE_STANDARD = 21;

		private ApciDef.CacheProperties m_properties;
		private byte m_uchMode;
		private byte m_uchMID;
		private CacheSegment m_pEEPROM;
		private CacheSegment m_pFLASH;
		private CacheSegment m_pRAM;

		public MIDCache(byte uchMID)
		{
			m_uchMode = APCI_CACHEMODE_OFF;
			m_uchMID = uchMID;
			m_pEEPROM = null;
			m_pFLASH = null;
			m_pRAM = null;

			m_properties.uchMethod = APCI_CACHEMETHOD_SIMPLE;
			m_properties.uchFrameSize = APCI_CACHEFRAMESIZE_STANDARD;
		}

		public void Finialize()
		{
			if (null != m_pEEPROM)
			{
				m_pEEPROM.Finialize();
			}

			if (null != m_pFLASH)
			{
				m_pFLASH.Finialize();
			}

			if (null != m_pRAM)
			{
				m_pRAM.Finialize();
			}
		}

		public bool IsCacheOn()
		{
			return (m_uchMode == APCI_CACHEMODE_ON);
		}

		public void SetProperties(ApciDef.CacheProperties pCachePropertiesStruct)
		{
			m_properties = pCachePropertiesStruct;
		}

		public void SetMode(byte uchMode)
		{
			m_uchMode = uchMode;
		}

		public void Clear()
		{
			if (null != m_pEEPROM)
			{
				m_pEEPROM.Clear();
			}

			if (null != m_pFLASH)
			{
				m_pFLASH.Clear();
			}

			if (null != m_pRAM)
			{
				m_pRAM.Clear();
			}
		}


		/// <summary>
		/// Only the first usDataLength bytes of dataToAdd are stored, starting at the parameter's
		/// lAddress.
		/// </summary>
		internal void AddData(ApciDb.DescrambledParameterStruct pParameterStruct, ushort usDataLength, byte[] dataToAdd)
		{
			var ulAddress = (uint) pParameterStruct.lAddress;

			if (IsOnEEPROM(pParameterStruct))
			{
				CreateEEPROMCacheIfNotExists();
				m_pEEPROM.AddData(ulAddress, dataToAdd.Take(usDataLength).ToList());
			}
			else if (IsOnFLASH(pParameterStruct))
			{
				CreateFLASHCacheIfNotExists();
				m_pFLASH.AddData(ulAddress, dataToAdd.Take(usDataLength).ToList());
			}
			else
			{
				CreateRAMCacheIfNotExists();
				m_pRAM.AddData(ulAddress, dataToAdd.Take(usDataLength).ToList());
			}
		}

		private void CreateEEPROMCacheIfNotExists()
		{
			if (null == m_pEEPROM)
			{
				m_pEEPROM = new CacheSegment(2);
			}
		}

		private void CreateFLASHCacheIfNotExists()
		{
			if (null == m_pFLASH)
			{
				m_pFLASH = new CacheSegment(3);
			}
		}

		private void CreateRAMCacheIfNotExists()
		{
			if (null == m_pRAM)
			{
				m_pRAM = new CacheSegment(3);
			}
		}

		/// <summary>
		/// On a hit the cached bytes are copied to the start of puchBuffer, dataLength is the
		/// parameter's own length, and the result is true. When the tree does not exist or any byte
		/// is missing, nothing is copied, dataLength is the read length from GetLengthWithNoMap,
		/// and the result is false.
		/// </summary>
		public bool GetDataAndOrLength(ApciDb.DescrambledParameterStruct pParameterStruct, out ushort dataLength, byte[] puchBuffer)
		{
			CacheSegment pCS;
			if (IsOnEEPROM(pParameterStruct))
			{
				pCS = m_pEEPROM;
			}
			else if (IsOnFLASH(pParameterStruct))
			{
				pCS = m_pFLASH;
			}
			else
			{
				pCS = m_pRAM;
			}

			if (null == pCS)
			{
				dataLength = GetLengthWithNoMap(m_properties, pParameterStruct);
				return false;
			}

			dataLength = ParameterHandler.CalculateDataLength(pParameterStruct);
			if (pCS.GetData((uint) pParameterStruct.lAddress, dataLength, out var data))
			{
				System.Array.Copy(data.ToArray(), 0, puchBuffer, 0, data.Count);
				return true;
			}

			dataLength = GetLengthWithNoMap(m_properties, pParameterStruct);
			return false;
		}

		public static ushort GetLengthWithNoMap(ApciDef.CacheProperties pCachePropertiesStruct, ApciDb.DescrambledParameterStruct pParameterStruct)
		{
			var usParameterDataLength = ParameterHandler.CalculateDataLength(pParameterStruct);
			var usAddDataLength = usParameterDataLength;
			var uchSize = (byte)(pCachePropertiesStruct.uchFrameSize - FRAME_OVERHEAD);

			// Rounds up to whole frame payloads: with payload 15, a 4-byte parameter becomes 15
			// and a 30-byte one stays 30; non-EEPROM areas return this value as is.
			if (usAddDataLength % uchSize > 0)
			{
				usAddDataLength += (byte)(uchSize - usAddDataLength % uchSize);
			}

			if (IsOnEEPROM(pParameterStruct))
			{
				var arAddress = (uint)pParameterStruct.lAddress;
				var arChecksumAddress = (uint)pParameterStruct.lChecksumAddress;

				// A parameter that starts more than one byte past lChecksumAddress is read at
				// exactly its own length: address 0x20 with checksum address 0x13 gives 4.
				if (arChecksumAddress < UInt32.MaxValue && arAddress > (arChecksumAddress + 1))
				{
					usAddDataLength = usParameterDataLength;
				}
				else
				{
					// Otherwise the read may not go past the byte after lChecksumAddress. From
					// 0x10 with checksum address 0x13 the block is 0x13 - 0x10 + 2 = 5 bytes, so a
					// rounded 15 is cut to 5; a parameter starting at lChecksumAddress + 1 gets 1.
					uint ulBlockDataLength = 0;
					if (arAddress <= arChecksumAddress)
					{
						ulBlockDataLength = arChecksumAddress - arAddress + 2;
					}
					else if (arAddress == (arChecksumAddress + 1))
					{
						ulBlockDataLength = 1;
					}

					if (usAddDataLength > ulBlockDataLength)
					{
						usAddDataLength = (byte)ulBlockDataLength;
					}
				}

				// The read is never shorter than the parameter itself, even when the block is.
				if (usAddDataLength < usParameterDataLength)
				{
					usAddDataLength = usParameterDataLength;
				}

				// If the padding past the parameter exceeds one payload less a byte, the length
				// falls back to the parameter length rounded up to whole payloads.
				if (usAddDataLength > usParameterDataLength && (usAddDataLength - usParameterDataLength) > (uchSize - 1))
				{
					if (usParameterDataLength % uchSize > 0)
					{
						usAddDataLength = (byte)(usParameterDataLength + uchSize - usParameterDataLength % uchSize);
					}
					else
					{
						usAddDataLength = usParameterDataLength;
					}
				}
			}

			return usAddDataLength;
		}

		private static bool IsOnEEPROM(ApciDb.ParameterStruct pParameterStruct)
		{
			return (pParameterStruct.bAreaNumber < 0xFE);
		}

		private static bool IsOnFLASH(ApciDb.ParameterStruct pParameterStruct)
		{
			return (pParameterStruct.bAreaNumber == 0xFE);
		}
	}
}
