/*
 * Connection raises Closing with this delegate before it closes its children and disconnects, and
 * raises Closed after its info has been disposed.
 */
namespace Torronix.ApciPlus.Communication
{
	public delegate void ConnectionClosedDelegate(IConnection connection);
}
