/*
 * Connection's constructor assigns itself through this setter when its info implements this
 * interface.
 */
namespace Torronix.ApciPlus.Communication
{
	internal interface IParentConnection
	{
		IConnection Connection { get; set; }
	}
}
