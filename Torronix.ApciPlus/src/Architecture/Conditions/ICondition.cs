/*
 * Defines a named, XML-serializable condition whose Check returns true or false against a Context.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    internal interface ICondition : IApciPlusXmlSerializable
    {
        string Name { get; }

        bool Check(Context context);
    }
}
