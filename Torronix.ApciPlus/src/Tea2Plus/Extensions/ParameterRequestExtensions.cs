/*
 * Helpers of the parameter request: completion tests of optional subtasks, and the list operations
 * that sort the parameters of a result into requested, related (min/max relations) and coupled
 * ones. Parameters are coupled when they are bound to the same data identifier of a node: they
 * are read and written together.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Extensions
{
    internal static class ParameterRequestExtensions
    {
        public static bool IsNotNullAndComplete(this ITask task)
        {
            return task != null && task.State == TaskState.Completed;
        }

        public static bool IsNotNullAndNotComplete(this ITask task)
        {
            return task != null && task.State != TaskState.Completed;
        }

        /// <summary>
        /// The codes that stand in a relation with one of codes (the other side of each such
        /// relation).
        /// </summary>
        public static List<string> FindRelatedTo(this IEnumerable<Relation> relations, List<string> codes)
        {
            var result = new List<string>();
            foreach (Relation relation in relations)
            {
                if (codes.Contains(relation.Greater) && !result.Contains(relation.Less))
                {
                    result.Add(relation.Less);
                }

                if (codes.Contains(relation.Less) && !result.Contains(relation.Greater))
                {
                    result.Add(relation.Greater);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the codes that the relation result lists as related parameters.
        /// </summary>
        public static void RemoveRelatedParameters(this List<string> codes, IRelationsResult relationsResult)
        {
            codes.RemoveAll(code => relationsResult.RelatedParameterCodes.Contains(code));
        }

        /// <summary>
        /// The codes of the other parameters bound to a data identifier that one of codes is bound
        /// to as well.
        /// </summary>
        public static List<string> FindCoupledTo(this IEnumerable<Tea2PlusParameter> parameters, List<string> codes)
        {
            List<Tea2PlusParameter> list = parameters.ToList();
            HashSet<string> dids = new HashSet<string>(list.Where(p => codes.Contains(p.Id.Code)).SelectMany(DidKeys));
            return list.Where(p => !codes.Contains(p.Id.Code) && DidKeys(p).Any(dids.Contains))
                       .Select(p => p.Id.Code)
                       .Distinct()
                       .ToList();
        }

        /// <summary>
        /// The codes together with the codes coupled to them.
        /// </summary>
        public static List<string> FindCoupledParameters(this IEnumerable<Tea2PlusParameter> parameters, List<string> codes)
        {
            return codes.Concat(parameters.FindCoupledTo(codes)).Distinct().ToList();
        }

        private static IEnumerable<string> DidKeys(Tea2PlusParameter parameter)
        {
            return parameter.SourceNodesAndBindings
                            .Where(kvp => kvp.Value != null && kvp.Value.GetDIDBinding() != null)
                            .Select(kvp => kvp.Key.PhysicalAddress + ":" + kvp.Value.GetDIDBinding().DataIdentifier);
        }

        /// <summary>
        /// Adds a parameter that has only its presentation for each presentation.
        /// </summary>
        public static void AddPresentationOnlyParameters(this List<Tea2PlusParameter> result, IDictionary<string, IParameterPresentation> presentations)
        {
            foreach (KeyValuePair<string, IParameterPresentation> presentation in presentations)
            {
                if (result.All(p => p.Id.Code != presentation.Key))
                {
                    result.Add(new Tea2PlusParameter(presentation.Key, new ParameterMetadata { Presentation = presentation.Value }, false));
                }
            }
        }

        /// <summary>
        /// Gives the parameters of the result their presentation, when there is one for them.
        /// </summary>
        public static void FillParametersWithPresentations(this List<Tea2PlusParameter> result, IDictionary<string, IParameterPresentation> presentations)
        {
            foreach (Tea2PlusParameter parameter in result)
            {
                IParameterPresentation presentation;
                var metadata = parameter.Metadata as ParameterMetadata;
                if (metadata != null && presentations.TryGetValue(parameter.Id.Code, out presentation) && presentation != null)
                {
                    metadata.Presentation = presentation;
                }
            }
        }

        /// <summary>
        /// Gives the parameters of the result their diagnostic object groups, and adds a parameter
        /// that has only its groups for each code not in the result.
        /// </summary>
        public static void AddDiagnosticObjectGroupsOnlyParameters(this List<Tea2PlusParameter> result, IDictionary<string, DiagnosticObjectGroupCollection> diagnosticObjectGroups)
        {
            foreach (KeyValuePair<string, DiagnosticObjectGroupCollection> groups in diagnosticObjectGroups)
            {
                Tea2PlusParameter parameter = result.FirstOrDefault(p => p.Id.Code == groups.Key);
                if (parameter == null)
                {
                    result.Add(new Tea2PlusParameter(groups.Key, new ParameterMetadata { DiagnosticObjectGroups = groups.Value }, false));
                }
                else if (parameter.Metadata is ParameterMetadata metadata)
                {
                    metadata.DiagnosticObjectGroups = groups.Value;
                }
            }
        }

        /// <summary>
        /// Drops the parameters whose display condition could not be evaluated from the result and
        /// from the context.
        /// </summary>
        public static void RemoveParametersWithDisplayConditionsErrors(this ParameterContext context, List<Tea2PlusParameter> result, List<string> codes)
        {
            result.RemoveAll(p => codes.Contains(p.Id.Code));
            context.RemoveRequestedParameters(codes);
            context.RemoveRelatedParameters(codes);
        }

        /// <summary>
        /// As above; the parameters related to the dropped ones, and those related to parameters
        /// that failed, go as well.
        /// </summary>
        public static void RemoveParametersWithDisplayConditionsErrors(this ParameterContext context, List<Tea2PlusParameter> result, List<string> codes,
                                                                       IRelationsResult relationsResult, List<string> relatedToErrors)
        {
            List<string> all = codes.Concat(relationsResult.Relations.FindRelatedTo(codes)).Concat(relatedToErrors).Distinct().ToList();
            context.RemoveParametersWithDisplayConditionsErrors(result, all);
        }
    }
}
