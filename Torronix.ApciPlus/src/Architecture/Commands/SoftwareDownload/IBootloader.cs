/*
 * A bootloader is a programming package that also holds its software and an estimator for maximum
 * write time.
 */
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
	public interface IBootloader : IProgrammingPackage
	{
		ISoftware Software { get; set; }

		ISoftwareProcessingTime MaximumWriteTime { get; set; }
	}
}
