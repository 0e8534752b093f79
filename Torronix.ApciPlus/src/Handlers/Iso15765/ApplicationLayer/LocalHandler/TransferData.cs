/*
 * Sends block transfer requests and turns the control unit's reply into a confirmation for the
 * layers above. The three Request overloads differ only in whether they pass timing parameters or
 * a callback, and all go to ServiceBase. Indication handles the whole reply itself. A positive
 * reply becomes a ConfirmParams with the block counter and the data after it, and a 0x7F reply for
 * this service becomes a NegativeConfirmParams. Anything else, including a failed network result,
 * is reported through Timeout and logged instead of confirmed.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
	internal class TransferData : ServiceBase<TransferData>, ITransferData
	{	
		/// <summary>
		/// 0x76 is 0x36 plus 0x40, which is the ISO 14229 offset between a request service
		/// identifier and its positive response identifier.
		/// </summary>
		internal TransferData(ICoordinator coordinator)
			: base(coordinator, 0x36, 0x76)
		{}

		public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TransferData.RequestParams request, TimingParameters tp)
		{
			base.Request(request, tp);
		}

		public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TransferData.RequestParams request)
		{
			base.Request(request, null);
		}

		public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TransferData.RequestParams request, Action beforeSendingRequest)
		{
			base.Request(request, null, beforeSendingRequest);
		}
        internal override void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            if (result == Result.Ok)
            {
				BaseConfirmParams confirm = null;

				if (messageData[0] == ConfirmSI)
				{
					try
					{
						// A positive reply holds the response identifier, then the block counter,
						// then the data. For length 5, the counter is messageData[1] and the three
						// bytes at indexes 2 to 4 become Data. Bytes in messageData past length
						// are ignored.
						if (length < 2)
						{
							BaseConfirmParams.MessageTooShort((int)length, "blockSequenceCounter");
						}

						// get the message (messageData) and convert it into TransferData Response code

						Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TransferData.ConfirmParams transferData = new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TransferData.ConfirmParams(ai)
						{
							BlockSequenceCounter = messageData[1],

							//data lenth is = length of messageData -2 . 
							Data = new byte[length - 2]
							
						};

						// copy messageData to data
						Array.Copy(messageData, 2, transferData.Data, 0, length - 2);

						confirm = transferData;

					}
					catch (Exception e)
					{
						// Any exception raised while building the confirmation ends up here. It is
						// reported as a P3 timeout and no confirmation is sent.
						Timeout(TimeoutType.P3_ApplicationLayerTimingParametersTiming, ai, e);

						return;
					}
				}

				// Negative response
				else if (messageData[0] == 0x7F && messageData[1] == si)
				{
					// A negative reply carries 0x7F, the echoed request identifier and the
					// response code, in that order.
					confirm = new NegativeConfirmParams { responseCode = messageData[2], Result = Torronix.ApciPlus.Communication.ApplicationLayerBase.Result.Negative, SI = messageData[1] };
				}
				else   
				{
					CommunicationException ce = new CommunicationException(CommunicationProblem.MessageDataFormatError, string.Format("received messageData:{0}", ByteArray.Format("{0:X2} ", messageData, (int)length)));

					Timeout(TimeoutType.P3_ApplicationLayerTimingParametersTiming, ai, ce);
					dlog.Both.Error(ce);

					return;
				}

				//complete confirmParam
				confirm.AddressInfo = ai;
				// AddressInfo is set here because NegativeConfirmParams is built without the
				// address.
				ConfirmService(confirm);
            }
            else
            {
                CommunicationException ce = new CommunicationException(CommunicationProblem.NetworkLayerError, string.Format("NetworkLayer returned result: {0}", result.ToString()));

                Timeout(TimeoutType.P2Star_ApplicationLayerTimingParametersTiming, ai, ce);
                dlog.Both.Error(ce);
            }

		}

		static readonly DoubleLog dlog = new DoubleLog(typeof(TransferData));
    }
}
