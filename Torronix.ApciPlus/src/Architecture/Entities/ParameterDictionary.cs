/*
 * Keyed collection of parameters looked up by their parameter id, so each id appears at most once.
 */
using System;
using System.Collections.ObjectModel;

namespace Torronix.ApciPlus.Architecture.Entities
{
    [Serializable()]
    public class ParameterDictionary : KeyedCollection<IParameterId, IParameter>
    {
        public ParameterDictionary()
        {

        }

        /// <summary>
        /// Copies references rather than parameters, so both dictionaries hold the same instances;
        /// KeyedCollection's Add throws on a repeated id.
        /// </summary>
        public ParameterDictionary(ParameterDictionary other)
        {
            foreach (var otherParam in other)
            {
                this.Add(otherParam);
            }
        }

        protected override IParameterId GetKeyForItem(IParameter parameter)
        {
            return parameter.Id;
        }
    }
}
