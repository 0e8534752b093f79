/*
 * Keeps a list of parameters searched by code, and its batch Add merges rather than replaces. A
 * known code keeps its existing object and only takes over a new primitive value, while unknown
 * codes are appended. Lookups by code back both Add and the Min/Max helpers, which reject dotted
 * paths and non-scalar values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Entities
{
    public class RelatedParameterCollection : List<IParameter> ,IRelatedParameterCollection
    {
        /// <summary>
        /// Contructs a new instance of a RelatedParameterCollection containing the list provided
        /// </summary>
        /// <param name="list">The IEnumerable collectioon of IParameters</param>
        public RelatedParameterCollection(IEnumerable<IParameter> list)
            : base(list)
        {
        }

        /// <summary>
        /// Example: the collection holds code A, and the batch brings A with a primitive value plus
        /// B. The existing A instance receives the new PrimitiveValue and keeps its place, the
        /// incoming A object is discarded, and B is appended. An incoming non-primitive parameter
        /// whose code is already known is dropped and changes nothing.
        /// </summary>
        internal new void Add(IEnumerable<IParameter> parameters)
        {
            foreach (IParameter param in parameters)
            {
                if (Contains(param.Id.Code))
                {
                    if (param.Value.IsPrimitive)
                        Get(param.Id.Code).PrimitiveValue = param.PrimitiveValue;
                }
                else
                    this.Add(param);
            }
        }

        /// <summary>
        /// Returns a IParameter instance reprsenting param for a given parameter code
        /// </summary>
        /// <param name="code">The parameter code</param>
        /// <returns>The param if a param with the provided parameter code was found, otherwise null.</returns>
        public IParameter Get(string code)
        {
            // SingleOrDefault returns null for an unknown code. It throws
            // InvalidOperationException if the constructor was given two entries with the same
            // code.
            return this.SingleOrDefault(p => p.Id.Code == code);
        }

        /// <summary>
        /// A boolean indicating whether or not this collection contains parameter with the provided code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool Contains(string code)
        {
            return Get(code) != null;
        }

        public override string ToString()
        {
            return ApiLogger.Format(this.Select(p => p.Id.Code));
        }

        #region Special functions to fetch value based on path (for Min/Max)

        /// <summary>
        /// Only plain codes are accepted. An unknown code yields null, while a dotted path, or a
        /// parameter whose value is not an IScalarRecord, throws.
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

        /// <summary>
        /// Applies the same checks as GetValue but returns the scalar record itself, so the caller
        /// gets the whole record rather than just its primitive value.
        /// </summary>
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
