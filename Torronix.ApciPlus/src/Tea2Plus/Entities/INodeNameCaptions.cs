/*
 * Captions and descriptions for each node name part (family, type, position), with an exception
 * slot and equality.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
	public interface INodeNameCaptions
	{
		string FamilyCaption { get; }
		string TypeCaption { get; }
		string PositionCaption { get; }
		string FamilyDescription { get; }
		string TypeDescription { get; }
		string PositionDescription { get; }
		Exception Exception { get; }

		bool Equals(INodeNameCaptions other);
	}
}
