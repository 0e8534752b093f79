/*
 * Marks a converter class with the type it handles, kept in Type.
 */
using System;

namespace Torronix.GDSP.NAMS.Contract.Converters
{
    public class JsonConverterForAttribute : Attribute
    {
        public Type Type { get; }

        public JsonConverterForAttribute(Type type)
        {
            Type = type;
        }
    }
}
