/*
 * Treats two parameters as equal when their Id.Code values match and hashes that same code, so
 * hashed collections deduplicate by code. Both arguments and their Id must be non-null.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Entities
{
    public class ParameterCodeEqualityComparer : IEqualityComparer<IParameter>
    {
        public bool Equals(IParameter x, IParameter y)
        {
            return x.Id.Code.Equals(y.Id.Code);
        }

        public int GetHashCode(IParameter obj)
        {
            return obj.Id.Code.GetHashCode();
        }
    }
}
