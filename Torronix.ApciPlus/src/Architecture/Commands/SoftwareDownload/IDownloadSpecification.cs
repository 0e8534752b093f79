/*
 * Maps each node to one software package, keyed by INode equality; being IDisposable, its owner
 * disposes it.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
	public interface IDownloadSpecification : IDisposable
	{
		IDictionary<INode, ISoftwarePackage> Packages { get; set; }
	}
}
