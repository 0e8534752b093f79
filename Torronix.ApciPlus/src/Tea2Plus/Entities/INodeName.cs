/*
 * Node name as three ushort parts, comparable to another name or a string.
 */
namespace Torronix.ApciPlus.Tea2Plus.Entities
{
	public interface INodeName
	{
		ushort NodeFamily { get; }
		ushort NodeType { get; }
		ushort NodePosition { get; }
		bool Equals(INodeName other);
		bool Equals(string nodeName);
		INodeName Clone();
	}
}
