/*
 * Disposable source of diagnostic object groups, fetched all at once or by parameters, MSW list,
 * parameter code or type; it also lists group types and the parameter codes a group collection
 * covers.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Entities;
using System.Collections.ObjectModel;

namespace Torronix.ApciPlus.Tea2Plus
{
	public interface IDiagnosticObjectGroupDataSource : IDataSource, IDisposable
	{
		DiagnosticObjectGroupCollection GetDiagnosticObjectGroups();
		DiagnosticObjectGroupCollection GetDiagnosticObjectGroups(IList<IParameter> parameters);
		/// <summary>
		/// A bare null argument is ambiguous among the three one-argument overloads, so callers
		/// must cast it.
		/// </summary>
		DiagnosticObjectGroupCollection GetDiagnosticObjectGroups(IList<string> MSWs);
		DiagnosticObjectGroupCollection GetDiagnosticObjectGroups(string parameterCode);
		DiagnosticObjectGroupCollection GetDiagnosticObjectGroupsByType(string type);
		ReadOnlyCollection<string> GetDiagnosticObjectGroupTypes();
		ReadOnlyCollection<string> GetParameterCodes(DiagnosticObjectGroupCollection groups);

	}
}
