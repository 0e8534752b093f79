/*
 * Declares settable-property shapes for one VCE log block and one VCE log node; IVceLogMid also
 * redeclares Equals and GetHashCode, so equality is part of its contract.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.ApciWrapper
{
	public interface IVceLogData
	{
		byte Mid { get; set;
		}
		int LogId { get; set;
		}
		byte Type { get; set;
		}
		uint NumberOfData { get; set;
		}
		byte[] LogData { get; set;
		}

	}

	public interface IVceLogMid
	{
		byte Mid { get; set; }
		byte VersionHigh { get; set; }
		byte VersionLow { get; set; }
		byte Type { get; set;
		}
		UInt32 NumberOfLogX { get; set;
		}
		byte ReadingNumber { get; set;
		}

		bool Equals(IVceLogMid other);
		bool Equals(object obj);

		int GetHashCode();
	}
}
