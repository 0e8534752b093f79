/*
 * Keeps a list of parameters that is searched by code. Adding a batch replaces any entry with the
 * same code, so each code stays unique after Add. Get, Contains, GetValue and GetParameter all
 * search by exact code. GetValue and GetParameter also require a path without dots and a scalar
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Entities
{
    public class RequestedParametersCollection : List<IParameter>
    {

        public RequestedParametersCollection(IEnumerable<IParameter> list) :base(list){}


        /// <summary>
        /// Uses SingleOrDefault, so it returns null when no code matches. It throws
        /// InvalidOperationException if two entries share the code, which can only happen through
        /// the constructor, since Add replaces duplicates.
        /// </summary>
        public IParameter Get(string code)
        {
            return this.SingleOrDefault(p => p.Id.Code == code);
        }

        public bool Contains(string code)
        {
            return Get(code) != null;
        }


        /// <summary>
        /// When an incoming parameter's code is already present, the old entry is removed and the
        /// new one is appended at the end. Replacing an entry therefore changes its position in the
        /// list.
        /// </summary>
        internal new void Add(IEnumerable<IParameter> parameters)
        {
            foreach (IParameter param in parameters)
            {
                if (Contains(param.Id.Code))
                    this.Remove(Get(param.Id.Code));

                this.Add(param);

            }
        }

        public override string ToString()
        {
            return ApiLogger.Format(this.Select(p => p.Id.Code));
        }

        #region Special functions to fetch value based on path (for Min/Max)

        /// <summary>
        /// Returns null for an unknown code and throws for a dotted path or a non-scalar value.
        /// GetParameter follows the same rules but returns the scalar record itself instead of its
        /// value.
        /// </summary>
        public PrimitiveValue GetValue(string paramPath)
        {
            if (paramPath.Contains("."))//if paramPath has '.' then this is a dotted parameter path
                throw new Exception("Parameter Paths not yet supported.");

            IParameter parameter = this.SingleOrDefault(p => p.Id.Code == paramPath);

            if (parameter == null)
                return null;

            if (!(parameter.Value is IScalarRecord))
                throw new Exception("Only scalar parameters allowed as Min//Max parameter ref.");

            return ((IScalarRecord)parameter.Value).Value;
        }

        internal IScalarRecord GetParameter(string paramPath)
        {
            if (paramPath.Contains("."))//if paramPath has '.' then this is a dotted parameter path
                throw new Exception("Parameter Paths not yet supported.");

            IParameter parameter = this.SingleOrDefault(p => p.Id.Code == paramPath);

            if (parameter == null)
                return null;

            if (!(parameter.Value is IScalarRecord))
                throw new Exception("Only scalar parameters allowed as Min//Max parameter ref.");

            return (IScalarRecord)parameter.Value;
        }
        #endregion
    }
}
