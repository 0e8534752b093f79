using System;
using System.IO;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
	/// <summary>
	/// Software made of address blocks that are read in order with MoveFirst, Read and MoveNext;
	/// dispose it when done.
	/// </summary>
	public interface ISoftware : IDisposable
	{
        /// <summary>
        /// Clears all software blocks.
        /// </summary>
	    void Clear();

		/// <summary>
		/// Add binary data from Intel Hex to a block without compression and no
		/// address fillers.
		/// </summary>
		/// <param name="hexData">Intel hex data.</param>
		/// <param name="addressOffset">Optional address offset.</param>
        void Load(IHexData hexData, uint addressOffset);

        /// <summary>
		/// Add binary data from Intel Hex to a block.
		/// </summary>
		/// <param name="hexData">Intel hex data.</param>
		/// <param name="addressOffset">Optional address offset.</param>
		/// <param name="compressionMethod">Compression method, if any.</param>
		/// <param name="encryptionMethod">Encryption method, if any.</param>
        /// <param name="uncompressedSize">Size of the data block before compression.</param>
        void Load(IHexData hexData, uint addressOffset, byte compressionMethod,
            byte encryptionMethod, long uncompressedSize);

	    /// <summary>
	    /// Add binary data from Intel Hex to a block.
	    /// </summary>
	    /// <param name="hexData">Intel hex data.</param>
	    /// <param name="addressOffset">Optional address offset.</param>
	    /// <param name="compressionMethod">Compression method, if any.</param>
	    /// <param name="encryptionMethod">Encryption method, if any.</param>
        /// <param name="uncompressedSize">Size of the data block before compression.</param>
	    /// <param name="memoryIdentifier">The memory identifier for the memory to program.</param>
        /// <param name="signature">The signature to use when this block is validated after transfer (they are tied to code versions, not physical parts.</param>
	    /// <param name="saveSignature">Whether or not to save the signature to the ECU.</param>
        void Load(IHexData hexData, uint addressOffset, byte compressionMethod, 
            byte encryptionMethod, long uncompressedSize,
	        byte memoryIdentifier, byte[] signature, byte saveSignature, ModuleType moduleType);

        /// <summary>
        /// Add binary data from Intel Hex to a block.
        /// </summary>
        /// <param name="hexData">Intel hex data.</param>
        /// <param name="addressOffset">Optional address offset.</param>
        /// <param name="memoryIdentifier">The memory identifier for the memory to program.</param>
        /// <param name="signature">The signature to use when this block is validated after transfer (they are tied to code versions, not physical parts.</param>
        /// <param name="saveSignature">Whether or not to save the signature to the ECU.</param>
        void Load(IHexData hexData, uint addressOffset, DataManipulation dataManipulation,
            byte memoryIdentifier, byte[] signature, byte saveSignature, ModuleType moduleType);

        /// <summary>
		/// Add binary data from stream at a starting address, could be to add
		/// the first block or some following block.
		/// </summary>
		/// <param name="hexStream">File name or other identification of the stream.</param>
		/// <param name="addressOffset">Optional address offset.</param>
		/// <param name="memoryIdentifier">The memory identifier for the memory to program.</param>
        /// <param name="signature">The signature to use when this block is validated after transfer (they are tied to code versions, not physical parts.</param>
		/// <param name="saveSignature">Whether or not to save the signature to the ECU.</param>
        void Load(RecordType recordType, Stream hexStream, uint addressOffset,
            DataManipulation dataManipulation,
	        byte memoryIdentifier, byte[] signature, byte saveSignature, ModuleType moduleType);
	    
		/// <summary>
		/// Add binary data from stream at a starting address, could be to add
		/// the first block or some following block.
		/// </summary>
		/// <param name="startAddress">Optional address offset.</param>
		/// <param name="stream">Stream to read data from.</param>
        void Load(uint startAddress, Stream stream);

		/// <summary>
		/// Add binary data from stream at a starting address, could be to add
		/// the first block or some following block.
		/// </summary>
		/// <param name="startAddress">Optional address offset.</param>
		/// <param name="stream">Stream to read data from.</param>
		/// <param name="compressionMethod">Compression method, if any.</param>
		/// <param name="encryptionMethod">Encryption method, if any.</param>
        /// <param name="uncompressedSize">Total size expected when decompressing.</param>
		void Load(uint startAddress, Stream stream, byte compressionMethod, byte encryptionMethod,
            long uncompressedSize);

		/// <summary>
        /// Add binary data from stream at a starting address, could be to add
        /// the first block or some following block.
        /// </summary>
        /// <param name="startAddress">Optional address offset.</param>
        /// <param name="stream">Stream to read data from.</param>
        /// <param name="compressionMethod">Compression method, if any.</param>
        /// <param name="encryptionMethod">Encryption method, if any.</param>
        /// <param name="uncompressedSize">Total size expected when decompressing.</param>
		/// <param name="memoryIdentifier">The memory identifier for the memory to program.</param>
        /// <param name="signature">The signature to use when this block is validated after transfer (they are tied to code versions, not physical parts.</param>
		/// <param name="saveSignature">0 = Only validate (important for screws :)), 1 = Save, 2 = Validate and save.</param>
        void Load(uint startAddress, Stream stream, byte compressionMethod, byte encryptionMethod,
            long uncompressedSize,
			byte memoryIdentifier, byte[] signature, byte saveSignature, ModuleType moduleType);

        /// <summary>
		/// Adds a software block to the software.
		/// </summary>
		/// <param name="startAddress">Optional address offset.</param>
		/// <param name="stream">Stream to read data from.</param>
        void AddBinaryBlock(uint startAddress, Stream stream);

        /// <summary>
		/// Adds a software block to the software.
		/// </summary>
		/// <param name="startAddress">Optional address offset.</param>
		/// <param name="stream">Stream to read data from.</param>
        /// <param name="compressionMethod">Compression method, if any.</param>
        /// <param name="encryptionMethod">Encryption method, if any.</param>
        void AddBinaryBlock(uint startAddress, Stream stream, byte compressionMethod, byte encryptionMethod,
            long uncompressedSize);

        /// <summary>
        /// Timeouts used while this software is programmed.
        /// </summary>
        ComponentProgrammingTimeouts ComponentProgrammingTimeouts { get; }

        /// <summary>
        /// Resets reading to the first block; call it before the first Read.
        /// </summary>
        void MoveFirst();

        /// <summary>
        /// Reads data from the internal collection of software.
        /// </summary>
        /// <param name="maxNoOfBytes">The maximum number of bytes to read.</param>
        /// <returns>Byte array with the current address and current data.</returns>
        byte[] Read(int maxNoOfBytes);

        /// <summary>
        /// Moves to the next data block.
        /// </summary>
        /// <returns>True if there is a next block, otherwise false.</returns>
        bool MoveNext();

        /// <summary>
        /// The total size of all software blocks (might be different than HighAddress + LowAddress).
        /// </summary>
        long TotalSize { get; }

        /// <summary>
        /// Identifier of the memory to program, given when the blocks are loaded.
        /// </summary>
        byte MemoryIdentifier { get; set; }

        /// <summary>
        /// Signature used to validate the blocks after transfer.
        /// </summary>
        byte[] Signature { get; set; }

        /// <summary>
        /// 0 only validates, 1 saves, 2 validates and saves.
        /// </summary>
        byte SaveSignature { get; set; }

        ModuleType ModuleType { get; set; }

        /// <summary>
        /// Total size of all blocks before compression.
        /// </summary>
        long TotalUncompressedSize { get; }

        /// <summary>
        /// 0-255 code of the compression method given at load time.
        /// </summary>
        byte CompressionMethod { get; }

        /// <summary>
        /// 0-255 code of the encryption method given at load time.
        /// </summary>
        byte EncryptionMethod { get; }

        /// <summary>
        /// Size of the current block as stored, which can be smaller than UncompressedSize when
        /// compressed.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Size of the current block after decompression.
        /// </summary>
        long UncompressedSize { get; }

        /// <summary>
        /// The first address of the collection (could be different than LowAddress).
        /// </summary>
        uint StartAddress { get; }

        /// <summary>
        /// Lowest address of all blocks.
        /// </summary>
        uint LowAddress { get; }

        /// <summary>
        /// Highest address of all blocks.
        /// </summary>
        uint HighAddress { get; }
	}
}
