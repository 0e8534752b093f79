/*
 * Declares one parameterless call returning a bool, named for reconnecting after bus-off.
 */
namespace Torronix.ApciPlus.Handlers.Common
{
	internal interface IBussOffHandler
	{
		bool ReconnectIfBusOff();
	}
}
