/*
 * Lists the connection states; Connected is value 0 and therefore the default.
 */
namespace Torronix.ApciPlus.Communication
{
	public enum ConnectionState
	{
		Connected,
		Suspended,
		Reconnecting,
		Disconnecting,
	}
}
