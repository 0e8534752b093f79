/*
 * The definition of a parameter as the online storage sends it: code, policy and presentation
 * flags, access mode, whether it can be controlled and the value record tree of its data.
 */
using System;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    [Serializable]
    internal class ParameterDefinition : IParameterDefinition
    {
        /// <summary>
        /// Every argument is stored as given without checks, so a null code, record or texts
        /// collection is kept.
        /// </summary>
        public ParameterDefinition(string parameterCode, PolicyFlags parameterPolicyFlags, PresentationFlags parameterPresentationFlags, bool isControllable,
                                   AccessModeType accessMode, IValueRecord valueRecord, ReadOnlyCollection<ITextPropertyValue> texts, string language)
        {
            ParameterCode = parameterCode;
            ParameterPolicyFlags = parameterPolicyFlags;
            ParameterPresentationFlags = parameterPresentationFlags;
            IsControllable = isControllable;
            AccessMode = accessMode;
            ValueRecord = valueRecord;
            Texts = texts;
            Language = language;
        }

        public PolicyFlags ParameterPolicyFlags { get; }

        public PresentationFlags ParameterPresentationFlags { get; }

        public bool IsControllable { get; }

        public AccessModeType AccessMode { get; }

        /// <summary>
        /// The record may be null; Clone and Equals both handle a missing record explicitly.
        /// </summary>
        public IValueRecord ValueRecord { get; }

        public string ParameterCode { get; }

        public ReadOnlyCollection<ITextPropertyValue> Texts { get; }

        public string Language { get; }

        public object Clone()
        {
            // Only the value record is copied, through its own Clone, with null kept as null. The
            // Texts collection and the other values are passed as they are, so the original and
            // the copy share the same texts.
            return new ParameterDefinition(ParameterCode, ParameterPolicyFlags, ParameterPresentationFlags, IsControllable, AccessMode,
                                           (IValueRecord)ValueRecord?.Clone(), Texts, Language);
        }

        public bool Equals(IParameterDefinition other)
        {
            // Equality uses code, access mode and value record only; policy and presentation
            // flags, controllability, texts and language are ignored. Two null records count as
            // equal, while a null record here against a non-null one is unequal.
            return other != null && ParameterCode == other.ParameterCode && AccessMode == other.AccessMode &&
                   (ValueRecord == null ? other.ValueRecord == null : ValueRecord.Equals(other.ValueRecord));
        }
    }
}
