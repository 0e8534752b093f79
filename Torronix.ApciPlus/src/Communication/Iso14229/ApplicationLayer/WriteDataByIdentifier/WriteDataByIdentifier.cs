using System.Collections.Generic;
#region Using Directives

using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

#endregion

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteDataByIdentifier
{
	/// <summary>
	/// The WriteDataByIdentifier is used to write the data record of a data identifier to the control unit.
	/// </summary>
	public class RequestParams : BaseRequestParams
	{
		private ushort did;
		private byte[] dataRecord;

		public override byte[] GetMessage(byte SI)
		{
			List<byte> message = new List<byte>();
			message.Add(SI);
			// The DID is written big-endian. For example, 0xF190 is sent as 0xF1, 0x90.
			message.Add((byte)((DataIdentifier & 0xFF00) >> 8));
			message.Add((byte)(DataIdentifier & 0x00FF));
			// A null DataRecord sends only the service ID and the DID.
			if (null != dataRecord)
				message.AddRange(dataRecord);
			return message.ToArray();
		}

		/// <summary>
		/// Gets or sets DID.
		/// </summary>
		public ushort DataIdentifier
		{
			get { return did; }
			set { did = value; }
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
	/// Confirmation of a <see cref="RequestParams"/> request 
	/// </summary>
	public class ConfirmParams : BaseConfirmParams
	{
		public ConfirmParams(AI ai) : 
			base(ai, (byte)ServiceIdentifier.WriteDataByIdentifierResponse, 
			Result.Positive, 
			null)
		{
		}

		/// <summary>
		/// Construct positive confirmation from received messageData.
		/// </summary>
		/// <param name="ai">The logical connection that the message was received on.</param>
		/// <param name="message"> The data from the received message</param>
		/// <param name="length">The length of the message</param>
		public ConfirmParams(AI ai, byte[] message, int length)
			: base(ai, (byte)ServiceIdentifier.WriteDataByIdentifierResponse,
			Result.Positive,
			null)
		{
			if (length < 3)
			{
				MessageTooShort(length, "dataIdentifier");
			}
			// The DID is rebuilt big-endian from bytes 1 and 2.
			this.DataIdentifier = (ushort)(message[1] << 8);
			this.DataIdentifier += (ushort)(message[2]);
		}

		/// <summary>
		/// The identifier of requested data.
		/// </summary>
		public ushort DataIdentifier { get; set; }

	}
}
