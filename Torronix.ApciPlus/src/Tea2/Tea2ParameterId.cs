/*
 * Identifies a Tea2 parameter by its code. An id built from the id of a parameter of another
 * architecture takes its code, so the same parameter can be looked up in Tea2 results.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class Tea2ParameterId : IParameterId
    {
        public Tea2ParameterId(string code)
        {
            Code = code;
        }

        public Tea2ParameterId(IParameterId parameterId)
            : this(parameterId.Code)
        {
        }

        public string Code { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Tea2ParameterId;
            return other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Code == null ? 0 : Code.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Code;
        }
    }
}
