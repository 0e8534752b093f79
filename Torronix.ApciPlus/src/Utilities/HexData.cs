/*
 * Hex content model: records with an address and length take data through TryAdd from text or from
 * address and bytes. Blocks can also take whole records and open a data stream. Containers hold
 * records in a linked list or blocks in a list.
 */
using System.Collections.Generic;
using System.IO;

namespace Torronix.ApciPlus.Utilities
{
	public enum RecordType
	{
		IntelHex,
		SRecord,
		BinaryData,
		BinaryArchive
	}

	public interface IHexRecord
	{
		uint Address { get; }
		uint Length { get; }
		bool TryAdd(string record);
		bool TryAdd(uint address, byte[] dataValues);
	}

	public interface IHexBlock : IHexRecord
	{
		Stream CreateDataStream();
		bool TryAdd(IHexRecord record);
	}

	public interface IHexData
	{
		LinkedList<IHexRecord> Records { get; }
	}

	public interface IHexDataBlocks
	{
		IList<IHexBlock> Blocks { get; }
	}
}
