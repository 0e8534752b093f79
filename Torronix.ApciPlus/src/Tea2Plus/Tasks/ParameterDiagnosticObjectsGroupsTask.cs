/*
 * Fetches the diagnostic object groups each parameter belongs to, keyed by parameter code. The
 * codes are taken when the task runs (typically from a definition or code task that ran before).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ParameterDiagnosticObjectsGroupsTask : DataSourceTask<IDictionary<string, DiagnosticObjectGroupCollection>>
    {
        private readonly IDiagnosticObjectGroupDataSource source;
        private readonly Func<IEnumerable<string>> codes;

        public ParameterDiagnosticObjectsGroupsTask(IDiagnosticObjectGroupDataSource source, Func<IEnumerable<string>> codes, int priority)
            : base(priority)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.codes = codes;
        }

        protected override IDictionary<string, DiagnosticObjectGroupCollection> Query()
        {
            var result = new Dictionary<string, DiagnosticObjectGroupCollection>();
            foreach (string code in (codes() ?? Enumerable.Empty<string>()).Distinct())
            {
                DiagnosticObjectGroupCollection groups = source.GetDiagnosticObjectGroups(code);
                if (groups != null)
                {
                    result.Add(code, groups);
                }
            }

            return result;
        }
    }
}
