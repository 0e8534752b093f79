/*
 * Identifies a Tea2Plus parameter by its code. Two ids are equal when their codes are, ignoring
 * case, so an id built again from the same code finds the same parameter.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class Tea2PlusParameterId : ITea2PlusParameterId
    {
        public Tea2PlusParameterId(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Tea2PlusParameterId;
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
