/*
 * Two addressing kinds: physical and functional.
 */
namespace Torronix.ApciPlus.Utilities
{
	public enum TAType
	{
		Physical,
		Functional
	}
}
