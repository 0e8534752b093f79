/*
 * Flags that let a command skip progress reporting, diagnostic session control or security access,
 * plus an interface holding a settable set of such flags.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands
{
	public interface ICommandControl
	{
		bool SkipReportingProgressItems { get; }
		bool SkipDiagnosticSessionControl { get; }
		bool SkipSecurityAccess { get; }
	}

	public interface ICommandControllable
	{
		ICommandControl CommandControl { get; set; }
	}
}
