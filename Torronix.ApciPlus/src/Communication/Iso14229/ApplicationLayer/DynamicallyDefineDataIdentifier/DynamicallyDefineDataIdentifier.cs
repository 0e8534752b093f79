/*
 * Encodes DynamicallyDefineDataIdentifier requests and decodes their positive responses.
 * BaseDynamicDidRequestParams.GetMessage writes SI and the subfunction byte, then calls the
 * virtual CompleteMessage, which each request subclass overrides to append its body: nothing or a
 * DID for clearing, the DID plus four bytes per IdentifierRecord, or the DID, a format byte and
 * each MemoryRecord. Requests keep records by reference, so values set on a record after Add still
 * reach a message built later.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.DynamicallyDefineDataIdentifier
{
	public class  IdentifierRecord
	{
		private UInt16 originalDid;
		private byte posInRecord;
		private byte dataSize;

		public IdentifierRecord()
		{
		}

		public IdentifierRecord(UInt16 did, byte startPosition, byte size)
		{
			this.originalDid = did;
			this.posInRecord = startPosition;
			this.dataSize = size;
		}

		/// <summary>
		/// Appends four bytes per record: source DID high byte, low byte, then position and size
		/// unchanged; DID 0x1234 at position 2 with size 3 gives 0x12, 0x34, 0x02, 0x03.
		/// </summary>
		public void CompleteMessage (List<byte> message)
		{
			message.Add((byte)(this.originalDid >> 8));
			message.Add((byte)(this.originalDid & 0x00FF));
			message.Add(this.posInRecord);
			message.Add(this.dataSize);
		}

		public UInt16 OriginalDataIdentifier
		{
			get { return originalDid; }
			set { originalDid = value; }
		}
		public byte PositionInDataRecord 
		{
			get { return posInRecord; }
			set { posInRecord = value; }
		}
		public byte DataSize
		{
			get { return dataSize; }
			set { dataSize = value; }
		}
	}

	public class MemoryRecord
	{
		private
			readonly byte memoryIdentifier;
		private UInt64 address;
		private UInt64 size;
		/// <summary>
		/// Set only by the three-argument constructor; the other constructors leave it false, so
		/// their records carry no identifier byte.
		/// </summary>
		bool memConcept;

		public MemoryRecord()
		{
		}

		public MemoryRecord(UInt64 address, UInt64 memorySize)
		{
			this.address = address;
			this.size = memorySize;
		}

		public byte MemoryIdentifier
		{
			get { return memoryIdentifier; }
		}

		/// <summary>
		/// With the identifier concept the identifier byte takes one of the addressBytes slots, so
		/// addressBytes 4 gives the identifier plus a 3-byte address; otherwise all four bytes hold
		/// the address. The size uses sizeBytes in both cases.
		/// </summary>
		public void CompleteMessage(List<byte> message, int addressBytes, int sizeBytes)
		{
			if(this.memConcept) 
			{
				message.Add(this.memoryIdentifier);
				message.AddBytesToListBigEndian(this.address, addressBytes - 1);
			} 
			else 
			{
				message.AddBytesToListBigEndian(this.address, addressBytes);
			}
			message.AddBytesToListBigEndian(this.size, sizeBytes);
		}

		public UInt64 Address
		{
			get { return address; }
			set { address = value; }
		}
		public UInt64 Size
		{
			get { return size; }
			set { size = value; }
		}

		public MemoryRecord(byte memoryIdentifier, uint address, uint size)
		{
			this.memoryIdentifier = memoryIdentifier;
			this.address = address;
			this.size = size;
			memConcept = true;
		}
	}

	public class BaseDynamicDidRequestParams : BaseRequestParams
	{
		protected UInt16 dynamicalDid;
		protected DynamicallyDefineDataIdentifierSubFunction subFunction;

		#region Properties

		public UInt16 DynamicallyDefinedDataIdentifier
		{
			get { return dynamicalDid; }
			set { dynamicalDid = value; }
		}

		public DynamicallyDefineDataIdentifierSubFunction SubFunction
		{
			get { return subFunction; }
			set { subFunction = value; }
		}

		#endregion

		#region BaseRequestParams Members

		/// <summary>
		/// Order is SI, subfunction, then whatever the override appends; the base override appends
		/// nothing, giving a two-byte message.
		/// </summary>
		public override byte[] GetMessage(byte SI)
		{
			List<byte> message = new List<byte>();
			message.Add(SI);
			message.Add((byte)this.SubFunction);
			this.CompleteMessage (message);
			return message.ToArray();
		}

		#endregion

		protected virtual void CompleteMessage (List<byte> message)
		{
		}
	}

	public class ClaerDynamicDidRequestParam : BaseDynamicDidRequestParams
	{
		#region Constructors

		public ClaerDynamicDidRequestParam()
		{
			this.subFunction =
				DynamicallyDefineDataIdentifierSubFunction.clearDynamicallyDefinedDataIdentifier;
		}

		#endregion

		#region BaseDynamicDidRequestParams Members

		protected override void CompleteMessage (List<byte> message)
		{
			// A DID of 0 is left out, so the message is only SI and subfunction; any other DID
			// adds its high and low bytes, making four bytes.
			if (this.DynamicallyDefinedDataIdentifier != 0) 
			{
				message.Add((byte)(this.dynamicalDid >> 8));
				message.Add((byte)(this.dynamicalDid & 0x00FF));
			}
		}

		#endregion
	}

	public class ByIdentifierRequestParams : BaseDynamicDidRequestParams
	{
		protected List<IdentifierRecord> records;

		#region Constructors

		public ByIdentifierRequestParams()
		{
			this.subFunction = DynamicallyDefineDataIdentifierSubFunction.defineByIdentifier;
			this.records = new List<IdentifierRecord>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns an all-zero record that is already in the list, so setting its properties
		/// afterwards changes the encoded message.
		/// </summary>
		public IdentifierRecord Add()
		{
			IdentifierRecord rec = new IdentifierRecord();
			records.Add (rec);
			return rec;
		}

		public void Add (IdentifierRecord rec)
		{
			records.Add(rec);
		}

		public IList<IdentifierRecord> IdentifierRecords
		{
			// AsReadOnly wraps the live list, so callers see later additions but must use Add or
			// ClearRecords to change it.
			get { return this.records.AsReadOnly(); }
		}

		public void ClearRecords()
		{
			this.records.Clear();
		}

		#endregion

		#region BaseDynamicDidRequestParams Members

		/// <summary>
		/// Here the DID is written even when it is 0. Records follow in insertion order, so two
		/// records give 12 bytes with SI and subfunction.
		/// </summary>
		protected override void CompleteMessage (List<byte> message)
		{
			message.Add((byte)(this.dynamicalDid >> 8));
			message.Add((byte)(this.dynamicalDid & 0x00FF));
			foreach (IdentifierRecord rec in this.records) 
			{
				rec.CompleteMessage(message);
			}
		}

		#endregion
	}

	public class ByMemoryRequestParams : BaseDynamicDidRequestParams
	{
		private int numBytesInAddress;
		private int numOfBytesInSize;
		protected List<MemoryRecord> records;

		#region Constructors

		public ByMemoryRequestParams()
		{
			this.subFunction = DynamicallyDefineDataIdentifierSubFunction.defineByMemoryAddress;
			this.records = new List<MemoryRecord>();
		}

		#endregion

		#region Properties

		public int NumberOfBytesInAddress
		{
			get { return numBytesInAddress; }
			set { numBytesInAddress = value; }
		}

		public int NumberOfBytesInSize
		{
			get { return numOfBytesInSize; }
			set { numOfBytesInSize = value; }
		}

		public MemoryRecord Add()
		{
			MemoryRecord rec = new MemoryRecord();
			records.Add(rec);
			return rec;
		}

		public void Add (MemoryRecord rec)
		{
			records.Add(rec);
		}

		#endregion

		#region BaseDynamicDidRequestParams Members

		protected override void CompleteMessage (List<byte> message)
		{
			message.Add((byte)(this.dynamicalDid >> 8));
			message.Add((byte)(this.dynamicalDid & 0x00FF));

			// Low nibble is the address width and high nibble the size width, so address 4 and
			// size 2 give 0x24; only widths 0 to 15 fit a nibble.
			byte addr = (byte) 
				( (NumberOfBytesInAddress & 0xF) +
				  ((NumberOfBytesInSize & 0xF ) << 4) );
			message.Add(addr);

			foreach(MemoryRecord rec in this.records)
			{
				rec.CompleteMessage (message, numBytesInAddress, numOfBytesInSize);
			}
		}

		#endregion
	}

	public class ConfirmParams : BaseConfirmParams
	{
		/// <summary>
		/// The base constructor gets message[1] only when it is present, so a message shorter
		/// than two bytes reaches the length check below.
		/// </summary>
		public ConfirmParams(AI ai, byte[] message) : 
			base(ai, (byte)ServiceIdentifier.DynamicallyDefineDataIdentifierResponse, Result.Positive, message.Length > 1 ? (byte?)message[1] : null)
		{
			if (message.Length < 2)
			{
				throw new Exception(
					String.Format("message is to short. Length = {0}", message.Length));
			}
			if (SI != message[0])
			{
				throw new Exception(
					String.Format("Message is not a confirmation for DynamicallyDefineDataIdentifier; messag[0] = {0}", 
					((DataIdentifier)message[0]).ToString()));
			}
			this.SubFunction = message[1];
			// Only an exact length of 4 sets the DID; a 2-byte response or any other length leaves
			// it at 0.
			if (message.Length == 4) // only subfunction and DID
			{
				this.DynamicallyDefinedDataIdentifier = (ushort)
					((message[2] * 256) + message[3]);
			}
		}

		/// <summary>
		/// The caller's length, not message.Length, governs these checks, and the null subfunction
		/// given to the base is then replaced from message[1].
		/// </summary>
		public ConfirmParams(AI ai, byte[] message, int length)
			: base(ai, (byte)ServiceIdentifier.DynamicallyDefineDataIdentifierResponse, Result.Positive, null)
		{
			if (length < 2)
			{
				MessageTooShort(length, "definitionType");
			}
			this.SubFunction = message[1];
			// This check uses the length parameter, so bytes past the declared length never
			// supply the DID.
			if (length >= 4)
			{
				this.DynamicallyDefinedDataIdentifier =
					(ushort)((message[2] * 256) + message[3]);
			}
		}

		public UInt16 DynamicallyDefinedDataIdentifier {get; internal set;}
	}
}
