/*
 * Carries the result of a relations query: the requested parameter codes, the related codes and
 * the Relation pairs, each exposed as a settable list.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Results
{
    [System.Serializable]
    internal class RelationsResult : IRelationsResult
    {
        public RelationsResult(IList<string> requestedParameterCodes, IList<string> relatedParameterCodes, IList<Relation> relations)
        {
            // A null argument becomes an empty list, so callers see no null list right after
            // construction; the public setters can still assign null later.
            RequestedParameterCodes = requestedParameterCodes ?? new List<string>();
            RelatedParameterCodes = relatedParameterCodes ?? new List<string>();
            Relations = relations ?? new List<Relation>();
        }

        public IList<string> RequestedParameterCodes { get; set; }

        public IList<string> RelatedParameterCodes { get; set; }

        public IList<Relation> Relations { get; set; }
    }
}
