/*
 * The parameter request task for any filter: builds the subtasks of ParameterRequestTaskBase from
 * the requested parameter properties and runs them in this order:
 *   1. a diagnostic object group filter is translated into parameter codes (TranslateGroupFilterTask);
 *   2. with a parameter context of relation scope, the min/max relations are fetched and the related
 *      codes join the request (ParameterRelationDataTask);
 *   3. bindings, when values or bindings are requested (ParameterBindingTask); with a context of
 *      coupling scope, the bindings of the parameters that share a node's data identifier with a
 *      requested one (the coupled parameters) are fetched as well and join the request;
 *   4. the security data of the vehicle's MSWs, when values are read (SecurityDataTask);
 *   5. the values (ReadDataTask, queued from the bindings) next to the database work: definitions
 *      (with groups and translated texts when asked), else presentations and groups, and finally the
 *      translation of all texts collected (TranslationTask).
 * ParameterAndMswNodeFamilyParameterRequestTask uses the protected constructor: it first asks a
 * parameter code source for the codes of the node-independent part of the filter, asks bindings
 * for those codes in the nodes the node-family part names, and definitions for the bound codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Commands;
using Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class GenericParameterRequestTask : ParameterRequestTaskBase, IParameterRequestTask
    {
        private readonly IFilterExpression<IParameterFilter> parameterDependentFilter;
        private readonly IFilterExpression<IParameterFilter> mswDependentFilter;
        private readonly List<string> extraCodes = new List<string>();
        private TranslateGroupFilterTask translateGroupFilter;
        private ParameterCodesTask codesTask;

        internal GenericParameterRequestTask(IDiagnosticServices appLayer,
            ushort sa,
            IVehicle vehicle,
            FilterExpression<IParameterFilter> filter,
            IParameterDataSource parameterDataSource,
            ISecuritySource securitySource,
            ITextDataSource textDataSource,
            IDiagnosticObjectGroupDataSource diagnosticObjectGroupDataSource,
            IParameterProperties parameterProperties,
            ParameterAccessType preferredAccess,
            int priority,
            bool abortOnError,
            ParameterContext context,
            Fingerprint fingerprint,
            bool optimizeRanges,
            ICommandControl commandControl)
            : this(appLayer, sa, vehicle, filter, null, null, parameterDataSource, securitySource, textDataSource,
                   diagnosticObjectGroupDataSource, null, parameterProperties, preferredAccess, priority, abortOnError, context,
                   fingerprint, optimizeRanges, commandControl)
        {
        }

        /// <summary>
        /// With a parameter code source and both filter parts, the codes of parameterDependentFilter
        /// are looked up first and bindings are asked for them in the nodes mswDependentFilter names.
        /// </summary>
        protected GenericParameterRequestTask(IDiagnosticServices appLayer,
            ushort sa,
            IVehicle vehicle,
            FilterExpression<IParameterFilter> filter,
            IFilterExpression<IParameterFilter> parameterDependentFilter,
            IFilterExpression<IParameterFilter> mswDependentFilter,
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
            : base(appLayer, sa, vehicle, filter, parameterDataSource, securitySource, textDataSource, diagnosticObjectGroupDataSource,
                   parameterCodeSource, parameterProperties, preferredAccess, priority, abortOnError, context, fingerprint,
                   optimizeRanges, commandControl)
        {
            this.parameterDependentFilter = parameterDependentFilter;
            this.mswDependentFilter = mswDependentFilter;
            Build();
        }

        private bool IsSplit => ParameterCodeSource != null && parameterDependentFilter != null && mswDependentFilter != null;

        private void Build()
        {
            bool translate = parameterProperties.HasFlag(ParameterProperty.TranslatedTexts) && textDataSource != null;
            bool groups = parameterProperties.HasFlag(ParameterProperty.Groups);
            bool readsValues = shallReadValues || readRelatedValues;
            bool needsBindings = ShallReadBindings() || IsSplit;
            bool needsDefinitions = parameterProperties.HasFlag(ParameterProperty.Definition) || needsBindings;

            // 1. The filter as the data sources understand it.
            if (TranslateGroupFilterTask.IsNeeded(GetFilter()))
            {
                translateGroupFilter = new TranslateGroupFilterTask(diagnosticObjectGroupDataSource, GetFilter(), Priority);
                Add(translateGroupFilter);
            }

            if (IsSplit)
            {
                codesTask = new ParameterCodesTask(ParameterCodeSource, () => parameterDependentFilter, Priority);
                Add(codesTask);
            }

            // 2. Relations: the related parameters are requested too.
            if (NeedtoHandleParameterRelation() && parameterDataSource?.MinMaxParameterSource != null)
            {
                parameterRelationDataTask = new ParameterRelationDataTask(parameterDataSource.MinMaxParameterSource, RequestFilter, vehicle, Priority);
                Add(parameterRelationDataTask);
                Add(new Cliff(this, TakeRelatedCodes));
            }

            // 3. Bindings, and the coupled parameters' bindings.
            if (needsBindings)
            {
                bindingTask = new ParameterBindingTask(parameterDataSource.BindingSource, BindingFilter, vehicle, preferredAccess, Priority);
                Add(bindingTask);
                if (NeedToHandleCoupledParameter())
                {
                    secondBindingTask = new ParameterBindingTask(parameterDataSource.BindingSource, VehicleNodesFilter, vehicle, preferredAccess, IsCoupled, Priority);
                    Add(secondBindingTask);
                    Add(new Cliff(this, TakeCoupledCodes));
                }
            }

            // 4. Security data for the reads.
            if (readsValues && securitySource != null && vehicle != null)
            {
                securityDataTask = new SecurityDataTask(securitySource, vehicle.Nodes, Priority);
                Add(securityDataTask);
            }

            // 5. Values beside the database work.
            if (readsValues)
            {
                readDataTask = new ReadDataTask(appLayer, sa, vehicle, optimizeRanges, Priority);
                valuesTaskSet = new SequentialTaskSet(Priority);
                valuesTaskSet.Add(new Cliff(this, QueueReads));
                valuesTaskSet.Add(readDataTask);
                AddSequentialValueTask(valuesTaskSet);
            }

            if (needsDefinitions)
            {
                definitionTask = new ParameterDefinitionTask(parameterDataSource.MetadataSource, DefinitionFilter, groups, translate, vehicle, Priority);
                AddSequentialDbTaskInBackground(definitionTask);
            }
            else
            {
                if (parameterProperties.HasFlag(ParameterProperty.Presentation))
                {
                    presentationTask = new ParameterPresentationTask(parameterDataSource.PresentationSource, RequestFilter, Priority);
                    AddSequentialDbTaskInBackground(presentationTask);
                }

                if (groups && diagnosticObjectGroupDataSource != null)
                {
                    diagnosticObjectGroupsTask = new ParameterDiagnosticObjectsGroupsTask(diagnosticObjectGroupDataSource, GroupCodes, Priority);
                    AddSequentialDbTaskInBackground(diagnosticObjectGroupsTask);
                }
            }

            if (translate && (definitionTask != null || presentationTask != null || diagnosticObjectGroupsTask != null))
            {
                textsForTranslation = new List<ITextPropertyValue>();
                translationTask = new TranslationTask(textDataSource, () => textsForTranslation, Priority);
                AddSequentialDbTask(new Cliff(this, GetTextsFromTasks));
                AddSequentialDbTaskInBackground(translationTask);
                areTextsTranslated = true;
            }
        }

        /// <summary>
        /// The requested filter once group filters are translated (in the split case: the looked-up
        /// codes).
        /// </summary>
        private IFilterExpression<IParameterFilter> RequestFilter()
        {
            if (IsSplit)
            {
                return CodeFilter(codesTask.GetResult() ?? new List<string>());
            }

            return translateGroupFilter != null ? translateGroupFilter.GetResult() : GetFilter();
        }

        /// <summary>
        /// The requested parameters and the related and coupled ones found so far.
        /// </summary>
        private IFilterExpression<IParameterFilter> RequestFilterWithExtras()
        {
            IFilterExpression<IParameterFilter> request = RequestFilter();
            if (extraCodes.Count == 0 || request == null)
            {
                return request;
            }

            return FilterExpression<IParameterFilter>.Or(request, (IParameterFilter)new ParameterCodeFilter(extraCodes));
        }

        private IFilterExpression<IParameterFilter> BindingFilter()
        {
            IFilterExpression<IParameterFilter> request = RequestFilterWithExtras();
            if (IsSplit && request != null)
            {
                return FilterExpression<IParameterFilter>.And(request, mswDependentFilter);
            }

            return request;
        }

        /// <summary>
        /// Definitions of the requested parameters; in the split case only of the bound ones.
        /// </summary>
        private IFilterExpression<IParameterFilter> DefinitionFilter()
        {
            if (IsSplit)
            {
                IDictionary<string, IList<IParameterBinding>> bindings = bindingTask.GetResult();
                List<string> codes = bindings == null ? new List<string>() : bindings.Keys.Union(extraCodes).ToList();
                return codes.Count == 0 ? null : CodeFilter(codes);
            }

            return RequestFilterWithExtras();
        }

        /// <summary>
        /// All parameters bound in the vehicle's nodes: where the coupled parameters are looked for.
        /// </summary>
        private IFilterExpression<IParameterFilter> VehicleNodesFilter()
        {
            var nodesFilter = new ParameterMswNodeFamilyFilter();
            nodesFilter.SetMswAndNodeFamiliesFromVehicle(vehicle);
            return new SingleExpression<IParameterFilter>(nodesFilter);
        }

        /// <summary>
        /// A binding is coupled when it is not one of a requested parameter but uses a data
        /// identifier that a requested parameter uses in the same MSW.
        /// </summary>
        private bool IsCoupled(IParameterBinding binding)
        {
            IDictionary<string, IList<IParameterBinding>> requested = bindingTask.GetResult();
            IDIDParameterBinding did = binding.GetDIDBinding();
            if (requested == null || did == null || requested.ContainsKey(binding.ParameterCode))
            {
                return false;
            }

            return requested.Values.SelectMany(b => b).Any(r => r.Msw == binding.Msw &&
                                                                r.GetDIDBinding() != null &&
                                                                r.GetDIDBinding().DataIdentifier == did.DataIdentifier);
        }

        private IEnumerable<string> GroupCodes()
        {
            IDictionary<string, IParameterPresentation> presentations = presentationTask?.GetResult();
            if (presentations != null)
            {
                return presentations.Keys;
            }

            if (IsSplit)
            {
                return codesTask.GetResult() ?? new List<string>();
            }

            List<ParameterCodeFilter> codeFilters = (RequestFilter() as FilterExpression<IParameterFilter>)?.GetFilters<ParameterCodeFilter>();
            if (codeFilters != null && codeFilters.Count > 0)
            {
                return codeFilters.SelectMany(f => f.ParameterCodes).Distinct();
            }

            return diagnosticObjectGroupDataSource.GetParameterCodes(diagnosticObjectGroupDataSource.GetDiagnosticObjectGroups());
        }

        private void TakeRelatedCodes()
        {
            IRelationsResult relations = parameterRelationDataTask.GetResult();
            relatedParameters = relations.RelatedParameterCodes.ToList();
            AddExtraCodes(relations.RelatedParameterCodes);
        }

        private void TakeCoupledCodes()
        {
            AddExtraCodes(secondBindingTask.GetResult()?.Keys ?? Enumerable.Empty<string>());
        }

        private void AddExtraCodes(IEnumerable<string> codes)
        {
            lock (Lock)
            {
                foreach (string code in codes)
                {
                    if (!extraCodes.Contains(code))
                    {
                        extraCodes.Add(code);
                    }
                }
            }
        }

        /// <summary>
        /// Decides which codes get their values read (with ReadRelatedValues: the requested and
        /// related ones, not the coupled ones) and queues the reads.
        /// </summary>
        private void QueueReads()
        {
            IDictionary<string, IList<IParameterBinding>> coupled = secondBindingTask?.GetResult();
            IDictionary<string, IList<IParameterBinding>> bindings = bindingTask.GetResult();
            if (bindings != null)
            {
                foreach (string code in bindings.Keys)
                {
                    if (coupled == null || !coupled.ContainsKey(code))
                    {
                        parameterToRetrieveValuesFor.Add(code);
                        if (relatedParameters == null || !relatedParameters.Contains(code))
                        {
                            requestedParameters.Add(code);
                        }
                    }
                }
            }

            InitiateReadingOfValues();
        }

        private static IFilterExpression<IParameterFilter> CodeFilter(IEnumerable<string> codes)
        {
            return new SingleExpression<IParameterFilter>(new ParameterCodeFilter(codes));
        }
    }
}
