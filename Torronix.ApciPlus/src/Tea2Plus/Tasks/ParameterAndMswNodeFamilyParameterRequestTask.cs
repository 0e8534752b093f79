/*
 * The parameter request task for a filter made of a node-family part (ParameterMswNodeFamilyFilter)
 * and a node-independent remainder: the codes of the remainder are looked up in the parameter code
 * source, their bindings are asked in the nodes the node-family part names, and definitions (and
 * values) follow for the bound codes only. Everything else works as in GenericParameterRequestTask.
 */
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Commands;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ParameterAndMswNodeFamilyParameterRequestTask : GenericParameterRequestTask
    {
        internal ParameterAndMswNodeFamilyParameterRequestTask(IDiagnosticServices appLayer,
            ushort sa,
            IVehicle vehicle,
            IFilterExpression<IParameterFilter> mswDependentFilter,
            IFilterExpression<IParameterFilter> parameterDependentFilter,
            IParameterDataSource parameterDataSource,
            ISecuritySource securitySource,
            ITextDataSource textDataSource,
            IDiagnosticObjectGroupDataSource diagnosticObjectGroupDataSource,
            IParameterCodesSource parameterCodeSource,
            IParameterProperties parameterProperties,
            ParameterAccessType preferredAccess,
            int priority,
            bool abortOnError,
            ParameterContext context,
            Fingerprint fingerprint,
            bool optimizeRanges,
            ICommandControl commandControl)
            : base(appLayer, sa, vehicle,
                   FilterExpression<IParameterFilter>.And(parameterDependentFilter, mswDependentFilter),
                   parameterDependentFilter, mswDependentFilter,
                   parameterDataSource, securitySource, textDataSource, diagnosticObjectGroupDataSource, parameterCodeSource,
                   parameterProperties, preferredAccess, priority, abortOnError, context, fingerprint, optimizeRanges, commandControl)
        {
        }
    }
}
