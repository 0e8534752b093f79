using System;
using System.Collections.Generic;

#region Using Directives

using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

#endregion

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteMemoryByAddress
{
	/// <summary>
	/// The WriteMemoryByAddress is used to write data to a memory area of the vehicle's control unit.
	/// </summary>
	public class RequestParams : BaseRequestParams
	{
		private byte noBytesInAddress;
		private byte noBytesInSize;
		private UInt64 memoryAddress;
		private UInt64 memorySize;
		private byte[] dataRecord;

		public override byte[] GetMessage(byte SI)
		{
			List<byte> message = new List<byte>();
			message.Add(SI);
			// A zero width means "not set", and the minimum byte count is then computed for this
			// message only, so a later change to Address or Size gets a matching width.
			byte noBytesInAddress = this.noBytesInAddress;
			if (noBytesInAddress == 0)
			{
				noBytesInAddress = memoryAddress.GetMinNumOfBytes();
			}
			byte noBytesInSize = this.noBytesInSize;
			if (noBytesInSize == 0)
			{
				noBytesInSize = memorySize.GetMinNumOfBytes();
			}
			// The format byte puts the size width in the high nibble and the address width in the
			// low nibble. For example, a 4-byte address with a 2-byte size gives 0x24. Widths
			// above 15 are truncated by the mask.
			message.Add((byte)(((noBytesInSize & 0x0F) << 4) + (noBytesInAddress & 0x0F)));

			message.AddBytesToListBigEndian(memoryAddress, noBytesInAddress);
			message.AddBytesToListBigEndian(memorySize, noBytesInSize);
			// DataRecord must be non-null and exactly Size bytes long. Otherwise the call throws
			// after the header bytes are built, and no message is returned.
			if ((this.dataRecord != null) && (this.dataRecord.Length == (long)memorySize))
			{
				message.AddRange(this.dataRecord);
			}
			else
			{
				throw new Exception("DataRecord length doesn't match memorySize.");
			}
			return message.ToArray();
		}

		/// <summary>
		/// Gets or sets number of bytes used for memory address representation.
		/// If this field is not set, then the required size in byte is calculated from the address value.
		/// </summary>
		public byte BytesInAddress
		{
			get { return noBytesInAddress; }
			set { noBytesInAddress = value; }
		}

		/// <summary>
		/// Gets or sets number of bytes used for data Size representation. If this field is not set, then
		/// the required size in byte is calculated from the size value.
		/// </summary>
		public byte BytesInSize
		{
			get { return noBytesInSize; }
			set { noBytesInSize = value; }
		}

		/// <summary>
		/// Gets or sets address part of the memory specification of the memory space that will be written.
		/// </summary>
		public UInt64 Address
		{
			get { return memoryAddress; }
			set { memoryAddress = value; }
		}

		/// <summary>
		/// Gets or sets length part of the memory specification of the memory space that will be written.
		/// </summary>
		public UInt64 Size
		{
			get { return memorySize; }
			set { memorySize = value; }
		}

		/// <summary>
		/// Gets or sets the data array.
		/// </summary>
		public byte[] DataRecord
		{
			get { return dataRecord; }
			set { dataRecord = value; }
		}

	}

	/// <summary>
	/// ConfirmParams for WriteMemoryByAddress.
	/// </summary>
	public class ConfirmParams : BaseConfirmParams
	{
		public ConfirmParams(AI ai, byte[] messageData, int length)
			: base(ai, (byte)ServiceIdentifier.WriteMemoryByAddressResponse, 
			Result.Positive, 
			null)
		{
			if (length < 2)
				MessageTooShort(length, "addressAndLengthFormatIdentifier");
			// The widths are decoded from the echoed format byte, with the low nibble for the
			// address and the high nibble for the size. This mirrors the request encoding.
			BytesInAddress = (byte)(messageData[1] & 0x0F);
			BytesInSize = (byte)((messageData[1] & 0xF0) >> 4);
			// Each length check comes before the read it guards, so a truncated echo reports which
			// field is missing.
			if (length < (2 + BytesInAddress))
				MessageTooShort(length, "memoryAddress");
			Address = BitConverterEx.ToUInt64BigEndian(messageData, 2, BytesInAddress);
			if (length < (2 + BytesInAddress + BytesInSize))
				MessageTooShort(length, "memorySize");
			Size = BitConverterEx.ToUInt64BigEndian(messageData, 2 + BytesInAddress, BytesInSize);
		}

		/// <summary>
		/// Gets or sets number of bytes used for memory address representation.
		/// </summary>
		/// <value>The bytes in address.</value>
		public byte BytesInAddress { get; set; }  

		/// <summary>
		/// Gets or sets number of bytes used for data Size representation.
		/// </summary>
		/// <value>The bytes in size.</value>
		public byte BytesInSize { get; set; }

		/// <summary>
		/// Gets or sets address part of the memory specification of the memory space that was written.
		/// </summary>
		/// <value>The address.</value>
		public UInt64 Address { get; set; }

		/// <summary>
		/// Gets or sets length part of the memory specification of the memory space that was written.
		/// </summary>
		/// <value>The size of the memory space.</value>
		public UInt64 Size { get; set; } 
	}
}
