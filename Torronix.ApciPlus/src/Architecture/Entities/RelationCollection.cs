/*
 * Holds relations between parameter codes, each with a Less side and a Greater side. It finds
 * every relation that touches a given code and adds batches without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Entities
{
    public class RelationCollection : List<Relation>, IRelationCollection
    {
        /// <summary>
        /// Contructs a new instance of a RelationCollection containing the list provided
        /// </summary>
        /// <param name="list">The IEnumerable collectioon of Relations</param>
        public RelationCollection(IEnumerable<Relation> list)
            : base(list)
        {
        }

        /// <summary>
        /// Returns an array of Relation instances representing relation of a given parameter code either in less or greater sides
        /// </summary>
        /// <param name="parameterCode">The parameter code</param>
        /// <returns>An array of Relation instances found with the provided ParameterCode</returns>
        public Relation[] GetRelations(string parameterCode)
        {
            // A code matches on either side, so a relation with Less "A" and Greater "B" is
            // returned for both "A" and "B". No match gives an empty array.
            return this.Where(r => r.Greater == parameterCode || r.Less == parameterCode).ToArray();
        }

        internal new void Add(IEnumerable<Relation> relations)
        {
            foreach (Relation r in relations)
            {
                // Duplicates are judged by List.Contains, that is by Relation's Equals. Each
                // relation is also checked against those added earlier in the same batch.
                if (!(this.Contains(r)))
                    this.Add(r);
            }
        }

        public override string ToString()
        {
            return ApiLogger.Format(this.Select(r=>r.ToString()));
        }
    }
}
