/*
 * Merges a Tea2Plus and a Tea2 parameter result into one MixedParameterResults. Merge first resets
 * instance state, rejects missing inputs and builds related-parameter pools from both contexts. It
 * then walks Tea2Plus errors, Tea2Plus parameters, Tea2 parameters and Tea2 errors in that order,
 * filling mixedParameters and mixedExceptions; each later pass checks those lists by Id.Code so a
 * parameter already placed is not added again. Pairs with equal values become MixedParameter
 * objects, differing values become ParameterValueConflictException entries combining both sides'
 * node readouts, and one-sided errors become MergeException entries. Last, the two contexts are
 * combined into one ParameterContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Tea2.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.MixedArchitectures
{
    /// <summary>
    /// Holds the state of one merge in instance fields, so Merge rebuilds everything on each call
    /// and reads its inputs from the two public properties rather than from arguments.
    /// </summary>
    public class ParameterResultMerger
    {
        /// <summary>
        /// Shared logger; both argument checks log their exception through it and then throw it.
        /// </summary>
        private static readonly DoubleLog Log = new DoubleLog(typeof(ParameterResultMerger));

        /// <summary>
        /// Result parameters of the current merge; passes query it by Id.Code to skip parameters
        /// already placed, and the merged context receives its entries.
        /// </summary>
        private List<IParameter> mixedParameters;
        /// <summary>
        /// Errors of the current merge, including value conflicts added from inside
        /// MergeTea2PlusParameterWithTea2Parameter; also queried by Id.Code to avoid duplicates.
        /// </summary>
        private List<ParameterException> mixedExceptions;

        /// <summary>
        /// Related Tea2Plus parameters are parameters that are missing because of tea2Plus errors, but there is a Tea2 parameter with an equal parameterId. It could be that the Tea2Plus-one would be null and that the Tea2-related one was the requested one.
        /// </summary>
        private List<IParameter> tea2PlusRelated;
        /// <summary>
        /// See Tea2PlusRelated
        /// </summary>
        private List<IParameter> tea2Related;

        /// <summary>
        /// Stays null unless both inputs carry a parameter context, so the returned results then
        /// have no context.
        /// </summary>
        private ParameterContext mixedContext;


        /// <summary>
        /// Both properties must be set before Merge; a null in either makes Merge throw.
        /// </summary>
        public Tea2Plus.Results.ParameterResults Tea2PlusParameterResult { get; set; }
        public Tea2.ParameterResults Tea2ParameterResult { get; set; }

        public ParameterResultMerger()
        {
            Tea2PlusParameterResult = null;
            Tea2ParameterResult = null;
        }

        /// <summary>
        /// Pass order matters: the Tea2Plus-side passes run first, and the Tea2 passes rely on
        /// their output in mixedParameters and mixedExceptions to drop entries already handled. The
        /// context merge runs last because it filters related parameters against the final lists.
        /// </summary>
        public IParameterResults Merge()
        {
            // Reset first so a reused instance carries nothing over from a previous call.
            Clear();
            ThrowExceptionIfOneResultTypeIsMissing();

            ExtractFromContexts();

            MergeTea2PlusErrors();
            MergeTea2PlusParameters();
            MergeTea2Parameters();
            MergeTea2Errors();

            MergeParameterContexts();

            return new MixedParameterResults(mixedParameters, mixedExceptions) {ParameterContext = mixedContext};
        }
        
        private void Clear()
        {
            mixedParameters = new List<IParameter>();
            mixedExceptions = new List<ParameterException>();
            tea2PlusRelated = null;
            tea2Related = null;
            mixedContext = null;
        }

        /// <summary>
        /// Builds tea2PlusRelated and tea2Related: each side's related parameters plus those of its
        /// requested parameters that are absent from its own result, so a value missing on one side
        /// can still be matched against the other side's context. Both pools stay null when neither
        /// side has a context; exactly one context throws.
        /// </summary>
        private void ExtractFromContexts()
        {
            IParameterContext tea2PlusParameterContext = Tea2PlusParameterResult.ParameterContext;
            IParameterContext tea2ParameterContext = Tea2ParameterResult.ParameterContext;

            if(tea2PlusParameterContext != null && tea2ParameterContext != null)
            {
                tea2PlusRelated = tea2PlusParameterContext.RelatedParameters.ToList();
                foreach(Tea2PlusParameter tea2PlusRequestedParam in tea2PlusParameterContext.RequestedParameters)
                {
                    // A requested Tea2Plus parameter whose readout is not in the result joins the
                    // pool here and may later meet a valid Tea2 value.
                    if(!Tea2PlusParameterResult.Contains(tea2PlusRequestedParam.Id))
                    {
                        tea2PlusRelated.Add(tea2PlusRequestedParam);
                    }
                }
                
                tea2Related = tea2ParameterContext.RelatedParameters.ToList();
                foreach(Tea2Parameter tea2RequestedParam in tea2ParameterContext.RequestedParameters)
                {
                    if(!Tea2ParameterResult.Contains(tea2RequestedParam.Id))
                    {
                        tea2Related.Add(tea2RequestedParam);
                    }
                }
            }
            else if(tea2PlusParameterContext != null || tea2ParameterContext != null)
            {
                ThrowOneContextMissingException();
            }
        }

        /// <summary>
        /// For each Tea2Plus error, looks for a Tea2 counterpart in a fixed order: a valid Tea2
        /// parameter with the converted id, then a Tea2 error with the same Id.Code, then a Tea2
        /// parameter in tea2Related. The first hit decides how the two merge; with none, the
        /// Tea2Plus error is kept unchanged.
        /// </summary>
        private void MergeTea2PlusErrors()
        {
            foreach(ParameterException tea2PlusError in Tea2PlusParameterResult.Errors)
            {
                // Tea2 lookups use a Tea2ParameterId built from the Tea2Plus id.
                Tea2ParameterId tea2ParameterId = new Tea2ParameterId(tea2PlusError.ParameterId);

                if(Tea2ParameterResult.Contains(tea2ParameterId))
                {
                    Tea2Parameter tea2Parameter = (Tea2Parameter) Tea2ParameterResult[tea2ParameterId];
                    MergeTea2PlusErrorWithValidTea2Parameter(tea2PlusError, tea2Parameter);
                }
                else
                {
                    // SingleOrDefault throws InvalidOperationException if the Tea2 result holds
                    // more than one error with this code.
                    ParameterException tea2Error = Tea2ParameterResult.Errors.SingleOrDefault(p => p.ParameterId.Code == tea2PlusError.ParameterId.Code);
                    if(tea2Error != null)
                    {
                        MergeTea2PlusErrorWithTea2Error(tea2PlusError, tea2Error);
                    }
                    else
                    {
                        // tea2Related is null when the inputs have no contexts, so this fallback
                        // is skipped then.
                        if(tea2Related != null)
                        {
                            Tea2Parameter tea2Parameter = (Tea2Parameter) tea2Related.SingleOrDefault(p => p.Id.Equals(tea2ParameterId));

                            if (tea2Parameter != null)
                            {
                                MergeTea2PlusErrorWithValidTea2Parameter(tea2PlusError, tea2Parameter);
                                // continue skips the AddException below, which only takes errors
                                // with no counterpart.
                                continue;
                            }
                        }

                        AddException(tea2PlusError);
                    }
                }
            }
        }

        /// <summary>
        /// A value conflict on the Tea2Plus side is widened with the Tea2 readouts; any other error
        /// is paired with the valid value.
        /// </summary>
        private void MergeTea2PlusErrorWithValidTea2Parameter(ParameterException tea2PlusError,
            Tea2Parameter tea2Parameter)
        {
            if(tea2PlusError.InnerException is ParameterValueConflictException valueConflict)
            {
                MergeTea2PlusValueConflictWithValidTea2Parameter(valueConflict, tea2Parameter);
            }
            else
            {
                MergeTea2PlusNonValueConlictErrorWithValidTea2Parameter(tea2PlusError, tea2Parameter);
            }
        }

        /// <summary>
        /// Records a MergeException of type Tea2PlusError holding the Tea2 value on one side and
        /// the Tea2Plus error on the other, so neither outcome is lost.
        /// </summary>
        private void MergeTea2PlusNonValueConlictErrorWithValidTea2Parameter(ParameterException tea2PlusError,
            Tea2Parameter tea2Parameter)
        {
            MixedPair tea2MixedPair = new MixedPair {Parameter = tea2Parameter};
            MixedPair tea2PlusMixedPair = new MixedPair {Exception = tea2PlusError};
            MergeException mergeException = new MergeException(tea2MixedPair, tea2PlusMixedPair, tea2PlusError.ParameterId, MergeExceptionType.Tea2PlusError);
            AddException(mergeException);
        }

        /// <summary>
        /// The combined conflict starts from the Tea2 node readouts and adds the Tea2Plus ones;
        /// Dictionary.Add throws ArgumentException if one node id occurs on both sides. The new
        /// exception is keyed by the Tea2 parameter id.
        /// </summary>
        private void MergeTea2PlusValueConflictWithValidTea2Parameter(ParameterValueConflictException valueConflict,
            Tea2Parameter tea2Parameter)
        {
            Dictionary<INodeId, IParameter> nodeParameters = GetNodeParameters(tea2Parameter);
            AddNodeParameters(nodeParameters, valueConflict.NodeParameters);
            AddException(new ParameterException(tea2Parameter.Id, new ParameterValueConflictException(nodeParameters)));
        }

        /// <summary>
        /// Two value conflicts are flattened into one conflict over all nodes; any other
        /// combination of errors becomes a MergeException of type Tea2AndTea2PlusError.
        /// </summary>
        private void MergeTea2PlusErrorWithTea2Error(ParameterException tea2PlusError, ParameterException tea2Error)
        {
            IParameterId parameterId = tea2PlusError.ParameterId;
            Exception innerTea2Plus = tea2PlusError.InnerException;
            Exception innerTea2 = tea2Error.InnerException;

            if(innerTea2Plus is ParameterValueConflictException innerValueConflictTea2Plus &&
               innerTea2 is ParameterValueConflictException innerValueConflictTea2)
            {
                ParameterException valueConflictException = MergeValueConflicts(parameterId, innerValueConflictTea2Plus, innerValueConflictTea2);
                AddException(valueConflictException);
            }
            else
            {
                MergeException mergeException = CreateMergeException(parameterId, tea2PlusError, tea2Error);
                AddException(mergeException);
            }
        }

        private void AddException(ParameterException exception)
        {
            mixedExceptions.Add(exception);
        }

        /// <summary>
        /// Puts the Tea2 error in the first pair and the Tea2Plus error in the second, the same
        /// order the other MergeException calls use.
        /// </summary>
        private static MergeException CreateMergeException(IParameterId parameterId, ParameterException tea2PlusError,
            ParameterException tea2Error)
        {
            MixedPair tea2Pair = new MixedPair {Exception = tea2Error};
            MixedPair tea2PlusPair = new MixedPair {Exception = tea2PlusError};
            return new MergeException(tea2Pair, tea2PlusPair, parameterId, MergeExceptionType.Tea2AndTea2PlusError);
        }

        /// <summary>
        /// Collects Tea2Plus nodes first, then Tea2 nodes, into a new dictionary; a node id present
        /// in both makes Dictionary.Add throw.
        /// </summary>
        private static ParameterException MergeValueConflicts(IParameterId parameterId, ParameterValueConflictException innerTea2Plus,
            ParameterValueConflictException innerTea2)
        {
            Dictionary<INodeId, IParameter> nodeParameters = new Dictionary<INodeId, IParameter>();
            AddNodeParameters(nodeParameters, innerTea2Plus.NodeParameters);
            AddNodeParameters(nodeParameters, innerTea2.NodeParameters);

            return new ParameterException(parameterId, new ParameterValueConflictException(nodeParameters));
        }

        /// <summary>
        /// Checking only the Tea2Plus context suffices because ExtractFromContexts has already
        /// thrown if exactly one context was null, so here both are present or both absent.
        /// </summary>
        private void MergeParameterContexts()
        {
            if(Tea2PlusParameterResult.ParameterContext == null)
            {
                return;
            }

            // The merged related list still contains the requested-but-missing entries that
            // ExtractFromContexts put into the pools.
            IList<IParameter> relatedParameters = MergeRelatedParameters();

            // Moves those entries out: anything whose code is in neither original
            // RelatedParameters list is removed from relatedParameters and returned, then joined
            // by the merged result parameters to form the second list of the new context.
            List<IParameter> unRelatedParameters = RemoveNonRelated(relatedParameters);
            unRelatedParameters.AddRange(GetRequestedParameters());

            IList<Relation> mergedContextRelations = MergeRelations();
            mixedContext = new ParameterContext(relatedParameters, unRelatedParameters, mergedContextRelations);
        }

        /// <summary>
        /// Mutates the passed list in place; removal happens in a second loop because removing from
        /// a list while enumerating it would throw.
        /// </summary>
        private List<IParameter> RemoveNonRelated(IList<IParameter> relatedParameters)
        {
// ReSharper disable PossibleMultipleEnumeration
            List<IParameter> parametersToRemove = new List<IParameter>();

            foreach (IParameter parameter in relatedParameters)
            {
                // An entry is kept only if at least one side's original context lists it as
                // related, matched by Id.Code.
                if (!AnyTea2PlusRelatedParameter(parameter) && !AnyTea2RelatedParameter(parameter))
                {
                    parametersToRemove.Add(parameter);
                }
            }

            foreach (IParameter parameterToRemove in parametersToRemove)
            {
                relatedParameters.Remove(parameterToRemove);
            }

            return parametersToRemove;
// ReSharper restore PossibleMultipleEnumeration
        }

        private bool AnyTea2RelatedParameter(IParameter parameter)
        {
            return Tea2ParameterResult.ParameterContext.RelatedParameters.Any(p => p.Id.Code.Equals(parameter.Id.Code));
        }

        private bool AnyTea2PlusRelatedParameter(IParameter parameter)
        {
            return Tea2PlusParameterResult.ParameterContext.RelatedParameters.Any(p => p.Id.Code.Equals(parameter.Id.Code));
        }

        /// <summary>
        /// Starts from all Tea2Plus relations and appends each Tea2 relation not already present by
        /// Relation.Equals, so a relation found in both contexts appears once. Cost grows with the
        /// product of the two counts.
        /// </summary>
        private IList<Relation> MergeRelations()
        {
            List<Relation> mergedContextRelations = new List<Relation>();
            mergedContextRelations.AddRange(Tea2PlusParameterResult.ParameterContext.Relations);
            foreach(Relation tea2Relation in Tea2ParameterResult.ParameterContext.Relations)
            {
                if(!mergedContextRelations.Any(r => r.Equals(tea2Relation)))
                {
                    mergedContextRelations.Add(tea2Relation);
                }
            }
            return mergedContextRelations;
        }

        /// <summary>
        /// Tea2Plus pool first, so on a shared code the Tea2Plus or combined entry is taken and
        /// MergeRelatedTea2Parameters then skips the Tea2 one.
        /// </summary>
        private IList<IParameter> MergeRelatedParameters()
        {
            List<IParameter> relatedParameters = new List<IParameter>();

            MergeRelatedTea2PlusParameters(relatedParameters);
            MergeRelatedTea2Parameters(relatedParameters);

            return relatedParameters;
        }

        /// <summary>
        /// Skips any code already in the result parameters or errors. Otherwise a Tea2 pool match
        /// by code is merged: equal values give a MixedParameter, differing ones add a conflict to
        /// mixedExceptions and nothing here. Without a match the Tea2Plus parameter is kept as is.
        /// </summary>
        private void MergeRelatedTea2PlusParameters(List<IParameter> relatedParameters)
        {
            foreach(Tea2PlusParameter tea2PlusParameter in tea2PlusRelated)
            {
                if(!mixedParameters.Any(p => p.Id.Code.Equals(tea2PlusParameter.Id.Code)) &&
                   !mixedExceptions.Any(e => e.ParameterId.Code.Equals(tea2PlusParameter.Id.Code)))
                {
                    // Matching here is by Id.Code, unlike the id conversion the earlier passes
                    // use; SingleOrDefault throws on two Tea2 entries with the same code.
                    Tea2Parameter tea2Parameter = (Tea2Parameter) tea2Related.SingleOrDefault(t => t.Id.Code.Equals(tea2PlusParameter.Id.Code));
                    if(tea2Parameter != null)
                    {
                        MixedParameter mixedParameter = MergeTea2PlusParameterWithTea2Parameter(tea2PlusParameter, tea2Parameter);

                        if(mixedParameter != null)
                        {
                            relatedParameters.Add(mixedParameter);
                        }
                    }
                    else
                    {
                        relatedParameters.Add(tea2PlusParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Adds Tea2 pool entries whose code appears in none of the result parameters, result
        /// errors or entries already collected.
        /// </summary>
        private void MergeRelatedTea2Parameters(List<IParameter> relatedParameters)
        {
            foreach(Tea2Parameter tea2Parameter in tea2Related)
            {
                if(!mixedParameters.Any(p => p.Id.Code.Equals(tea2Parameter.Id.Code)) &&
                   !mixedExceptions.Any(e => e.ParameterId.Code.Equals(tea2Parameter.Id.Code)) &&
                   !relatedParameters.Any(p => p.Id.Code.Equals(tea2Parameter.Id.Code)))
                {
                    relatedParameters.Add(tea2Parameter);
                }
            }
        }

        /// <summary>
        /// Supplies the merged result parameters; AddRange copies its entries into the new
        /// context's list.
        /// </summary>
        private IEnumerable<IParameter> GetRequestedParameters()
        {
            return mixedParameters;
        }

        /// <summary>
        /// Runs last: a Tea2 error whose id matches a Tea2Plus pool entry is merged with it;
        /// otherwise it is kept only if no error with its code was recorded yet, which drops errors
        /// already merged in MergeTea2PlusErrors or conflicts from earlier passes.
        /// </summary>
        private void MergeTea2Errors()
        {
            foreach(ParameterException tea2Error in Tea2ParameterResult.Errors)
            {
                if(tea2PlusRelated != null)
                {
                    // Matches by comparing the error's id with a Tea2ParameterId built from each
                    // pool entry.
                    Tea2PlusParameter tea2PlusParameter = (Tea2PlusParameter) tea2PlusRelated.SingleOrDefault(p => tea2Error.ParameterId.Equals(new Tea2ParameterId(p.Id)));
                    if(tea2PlusParameter != null)
                    {
                        MergeTea2PlusParameterWithTea2Error(tea2PlusParameter, tea2Error);
                        continue;
                    }
                }

                if(mixedExceptions.All(e => e.ParameterId.Code != tea2Error.ParameterId.Code))
                {
                    AddException(tea2Error);
                }
            }
        }

        /// <summary>
        /// Tea2 parameters matching a Tea2Plus pool entry are merged with it; the rest are added
        /// only if neither results nor errors hold their code yet, which drops those already
        /// combined in MergeTea2PlusParameters or turned into conflicts there.
        /// </summary>
        private void MergeTea2Parameters()
        {
            foreach(Tea2Parameter tea2Parameter in Tea2ParameterResult)
            {
                if(tea2PlusRelated != null)
                {
                    Tea2PlusParameter tea2PlusParameter = (Tea2PlusParameter) tea2PlusRelated.SingleOrDefault(p => tea2Parameter.Id.Equals(new Tea2ParameterId(p.Id)));
                    if(tea2PlusParameter != null)
                    {
                        MixedParameter mixedParameter = MergeTea2PlusParameterWithTea2Parameter(tea2PlusParameter, tea2Parameter);
                        if(mixedParameter != null)
                        {
                            AddParameter(mixedParameter);
                        }
                        // continue also when the merge gave null, because the conflict has already
                        // been recorded.
                        continue;
                    }
                }
                if(mixedExceptions.All(e => e.ParameterId.Code != tea2Parameter.Id.Code) &&
                   mixedParameters.All(e => e.Id.Code != tea2Parameter.Id.Code))
                {
                    AddParameter(tea2Parameter);
                }
            }
        }

        /// <summary>
        /// For each Tea2Plus value, looks for a counterpart in order: a valid Tea2 parameter, a
        /// Tea2 error with the same code, a Tea2 parameter in tea2Related; with none, the Tea2Plus
        /// value enters the result alone.
        /// </summary>
        private void MergeTea2PlusParameters()
        {
            foreach(Tea2PlusParameter tea2PlusParameter in Tea2PlusParameterResult)
            {
                // Here the id is cast to Tea2ParameterId rather than constructed as in the other
                // passes.
                if(Tea2ParameterResult.Contains((Tea2ParameterId) tea2PlusParameter.Id))
                {
                    Tea2Parameter tea2Parameter = (Tea2Parameter) Tea2ParameterResult[(Tea2ParameterId) tea2PlusParameter.Id];
                    MixedParameter mixedParameter = MergeTea2PlusParameterWithTea2Parameter(tea2PlusParameter, tea2Parameter);

                    // null means the values differed and a conflict has already been added to
                    // mixedExceptions.
                    if(mixedParameter != null)
                    {
                        AddParameter(mixedParameter);
                    }
                }
                else
                {
                    ParameterException tea2Error = Tea2ParameterResult.Errors.SingleOrDefault(p => p.ParameterId.Code == tea2PlusParameter.Id.Code);

                    if(tea2Error != null)
                    {
                        MergeTea2PlusParameterWithTea2Error(tea2PlusParameter, tea2Error);
                    }
                    else
                    {
                        if(tea2Related != null)
                        {
                            Tea2ParameterId tea2ParameterId = new Tea2ParameterId(tea2PlusParameter.Id);
                            Tea2Parameter tea2Parameter = (Tea2Parameter) tea2Related.SingleOrDefault(p => p.Id.Equals(tea2ParameterId));

                            if(tea2Parameter != null)
                            {
                                MixedParameter mixedParameter = MergeTea2PlusParameterWithTea2Parameter(tea2PlusParameter, tea2Parameter);
                                if(mixedParameter != null)
                                {
                                    AddParameter(mixedParameter);
                                }
                                continue;
                            }
                        }
                        AddParameter(tea2PlusParameter);
                    }
                }
            }
        }

        /// <summary>
        /// A Tea2 value conflict is extended with the Tea2Plus node readouts (Tea2Plus nodes first)
        /// into one conflict keyed by the Tea2Plus id; any other Tea2 error becomes a
        /// MergeException of type Tea2Error pairing it with the Tea2Plus value.
        /// </summary>
        private void MergeTea2PlusParameterWithTea2Error(Tea2PlusParameter tea2PlusParameter, ParameterException tea2Error)
        {
            if(tea2Error.InnerException is ParameterValueConflictException innerValueConflict)
            {
                Dictionary<INodeId, IParameter> nodeParameters = GetNodeParameters(tea2PlusParameter);
                AddNodeParameters(nodeParameters, innerValueConflict.NodeParameters);
                AddException(new ParameterException(tea2PlusParameter.Id, new ParameterValueConflictException(nodeParameters)));
            }
            else
            {
                MixedPair tea2MixedPair = new MixedPair {Exception = tea2Error};
                MixedPair tea2PlusMixedPair = new MixedPair {Parameter = tea2PlusParameter};
                MergeException mergeException = new MergeException(tea2MixedPair, tea2PlusMixedPair, tea2PlusParameter.Id, MergeExceptionType.Tea2Error);
                AddException(mergeException);
            }
        }

        private void AddParameter(IParameter mixedParameter)
        {
            mixedParameters.Add(mixedParameter);
        }

        /// <summary>
        /// Copies every entry with Dictionary.Add, so a key already present throws
        /// ArgumentException instead of being overwritten.
        /// </summary>
        private static void AddNodeParameters(Dictionary<INodeId, IParameter> dictionary, IDictionary<INodeId, IParameter> nodeParameters)
        {
            foreach(KeyValuePair<INodeId, IParameter> nodeParameter in nodeParameters)
            {
                dictionary.Add(nodeParameter.Key, nodeParameter.Value);
            }
        }

        /// <summary>
        /// Returns a MixedParameter when the values match. Otherwise it records a
        /// ParameterValueConflictException holding Tea2 nodes then Tea2Plus nodes under the
        /// Tea2Plus id and returns null, so every caller must check for null before adding.
        /// </summary>
        private MixedParameter MergeTea2PlusParameterWithTea2Parameter(Tea2PlusParameter tea2PlusParameter,
                                                                       Tea2Parameter tea2Parameter)
        {
            if(AreValuesEqual(tea2PlusParameter, tea2Parameter))
            {
                return new MixedParameter(tea2PlusParameter, tea2Parameter);
            }

            Dictionary<INodeId, IParameter> errorDictionary = new Dictionary<INodeId, IParameter>();
            AddNodeParameters(errorDictionary, GetNodeParameters(tea2Parameter));
            AddNodeParameters(errorDictionary, GetNodeParameters(tea2PlusParameter));
            ParameterValueConflictException conflictException = new ParameterValueConflictException(errorDictionary);
            AddException(new ParameterException(tea2PlusParameter.Id, conflictException));
            return null;
        }

        /// <summary>
        /// ToDictionary builds a new dictionary with keys and values upcast to the interface types;
        /// duplicate keys would throw.
        /// </summary>
        private static Dictionary<INodeId, IParameter> GetNodeParameters(Tea2PlusParameter tea2PlusParameter)
        {
            return
                tea2PlusParameter.nodeParameters.ToDictionary(kvp => (INodeId) kvp.Key, kvp => (IParameter) kvp.Value);
        }

        private static Dictionary<INodeId, IParameter> GetNodeParameters(Tea2Parameter tea2Parameter)
        {
            return
                tea2Parameter.nodeParameters.ToDictionary(kvp => (INodeId) kvp.Key, kvp => (IParameter) kvp.Value);
        }

        /// <summary>
        /// Dispatch depends on the Tea2 value's type: scalars compare after rounding, a Tea2 enum
        /// against a Tea2Plus bool compares as booleans, and everything else falls back to
        /// PrimitiveValue.Equals.
        /// </summary>
        private bool AreValuesEqual(Tea2PlusParameter tea2PlusParameter, Tea2Parameter tea2Parameter)
        {
            // A Tea2 scalar requires a Tea2PlusScalarRecord on the other side;
            // AreRoundedScalarsEqual casts it and throws InvalidCastException otherwise.
            if(tea2Parameter.Value is ScalarRecord)
            {
                return AreRoundedScalarsEqual(tea2PlusParameter, tea2Parameter);
            }
            if(tea2Parameter.Value is EnumRecord && tea2PlusParameter.Value is Tea2PlusBoolRecord)
            {
                return AreBooleansEqual(tea2PlusParameter, tea2Parameter);
            }
            return tea2PlusParameter.PrimitiveValue.Equals(tea2Parameter.PrimitiveValue);
        }

        /// <summary>
        /// Convert.ToBoolean maps the Tea2 enum's primitive value, so a numeric 0 gives false and
        /// any other number gives true; that result is compared with the Tea2Plus bool.
        /// </summary>
        private static bool AreBooleansEqual(Tea2PlusParameter tea2PlusParameter, Tea2Parameter tea2Parameter)
        {
            bool tea2PBooleanValue = Convert.ToBoolean(tea2Parameter.PrimitiveValue.Value);
            return ((Tea2PlusBoolRecord) tea2PlusParameter.Value).Value.Value.Equals(tea2PBooleanValue);
        }

        /// <summary>
        /// Each side is rounded to its own DefaultNumberOfDecimals before comparing. Math.Round on
        /// decimal rounds halves to even, so with 2 decimals a Tea2 value 12.345 becomes 12.34 and
        /// a Tea2Plus value 12.3449 also becomes 12.34; the two then compare equal through
        /// PrimitiveValue.Equals.
        /// </summary>
        private static bool AreRoundedScalarsEqual(Tea2PlusParameter tea2PlusParameter, Tea2Parameter tea2Parameter)
        {
            ScalarRecord tea2ScalarRecord = (ScalarRecord) tea2Parameter.Value;
            PrimitiveValue roundedTea2Value = new PrimitiveValue(tea2ScalarRecord.DefaultValue.Type, Math.Round((decimal) tea2ScalarRecord.DefaultValue, tea2ScalarRecord.DefaultNumberOfDecimals), tea2ScalarRecord.DefaultValue.FormatProvider);
            Tea2PlusScalarRecord tea2PlusScalarRecord = (Tea2PlusScalarRecord) tea2PlusParameter.Value;
            PrimitiveValue roundedTea2PClusValue = new PrimitiveValue(tea2PlusScalarRecord.DefaultValue.Type, Math.Round((decimal) tea2PlusScalarRecord.DefaultValue, tea2PlusScalarRecord.DefaultNumberOfDecimals),
                                                                      tea2PlusScalarRecord.DefaultValue.FormatProvider);
            return roundedTea2PClusValue.Equals(roundedTea2Value);
        }

        /// <summary>
        /// Both inputs are required; the exception is logged before it is thrown.
        /// </summary>
        private void ThrowExceptionIfOneResultTypeIsMissing()
        {
            if(Tea2ParameterResult == null || Tea2PlusParameterResult == null)
            {
                throw Log.Both.Error(new InvalidOperationException("Results to merge must be from different architectures."));
            }
        }

        /// <summary>
        /// Raised only from ExtractFromContexts, when exactly one side has a context.
        /// </summary>
        private void ThrowOneContextMissingException()
        {
            throw Log.Both.Error(new InvalidOperationException("Results to merge must both use or both not use a parameter context."));
        }
    }
}
