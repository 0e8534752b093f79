/*
 * Declares one read-only string property, ProposedAction, for implementing types to supply.
 */
namespace Torronix.ApciPlus.Error
{
	public interface IRemediable
	{
		string ProposedAction { get; }
	}
}
