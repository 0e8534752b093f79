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
    /// Flags enum; bit value 2 is not used. After RelatedValues come other names of the flags
    /// above and further flags, each its own bit from 128 up.
    /// </summary>
    [FlagsAttribute]
    public enum ParameterProperty
    {
        TranslatedTexts = 1,
        Definition = 4,
        Binding = 8,
        Value = 16,
        Groups = 32,
        RelatedValues = 64,

        /// <summary>
        /// Other names of the flags above: the presentation is the translated caption and description.
        /// </summary>
        Presentation = TranslatedTexts,
        Bindings = Binding,
        ReadValue = Value,
        ReadRelatedValues = RelatedValues,

        /// <summary>
        /// Further flags, each its own bit from 128 up.
        /// </summary>
        ConvRefValue = 128,
        RealValue = 256,
        RequiredLoggedOnLevel = 512,
        WriteAccess = 1024,
        Info = 2048,
        Online = 4096,
        OnlineExecute = 8192,
        Force = 16384,
        Cached = 32768,
        ProcessAlarms = 65536,
        ForceUnknownFaultUpdate = 131072,
        SkipSafetyCheck = 262144,
        ExecuteInPriority = 524288,
    }
}
