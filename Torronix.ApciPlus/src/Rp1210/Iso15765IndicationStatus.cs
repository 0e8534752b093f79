/*
 * Four kinds of ISO 15765 indication: message, confirm, first frame, receive error.
 */
using Torronix.ApciPlus.GenericRp1210;

namespace Torronix.ApciPlus.Rp1210
{
	public enum Iso15765IndicationStatus
	{
		ActualMessage,
		Confirm,
		FirstFrame,
		RxErrorIndication
	}
}
