using System;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    /// <summary>
    /// Flags that choose what a parameter request returns.
    /// </summary>
    public interface IParameterProperties : IProperties
    {
        ParameterProperty Flags { get; set; }

        bool HasFlag(ParameterProperty propertyMask);

        bool HasAllFlags(ParameterProperty propertyMask);
    }

    /// <summary>
    /// Flags enum; bit value 2 is not used, so the values are 1, 4, 8, 16, 32 and 64.
    /// </summary>
    [FlagsAttribute]
    public enum ParameterProperty
    {
        TranslatedTexts = 1,
        Definition = 4,
        Binding = 8,
        Value = 16,
        Groups = 32,
        RelatedValues = 64
    }
}
