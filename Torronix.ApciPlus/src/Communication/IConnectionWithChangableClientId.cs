/*
 * Internal capability for giving a connection a new short client id.
 */
namespace Torronix.ApciPlus.Communication
{
	internal interface IConnectionWithChangableClientId
	{
		void SetNewClientId(short clientId);
	}
}
