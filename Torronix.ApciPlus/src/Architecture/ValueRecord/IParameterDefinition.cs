using System;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Defines the structure and binary representation of of a parameter    
    /// </summary>
    public interface IParameterDefinition : IEquatable<IParameterDefinition>
    {
        /// <summary>
        /// Gets the Policy for this parameter definition
        /// </summary>
        PolicyFlags ParameterPolicyFlags { get; }

        /// <summary>
        /// Gets the PresentationFlags for this parameter definition
        /// </summary>
        PresentationFlags ParameterPresentationFlags { get; }

        /// <summary>
        /// Indicates if the parameter can be controlled by the diagnostic envirionment
        /// </summary>
        bool IsControllable { get; }

        /// <summary>
        /// Gets the AccessModeType of this parameter
        /// </summary>
        AccessModeType AccessMode { get; }
        

        /// <summary>
        /// Gets the value record tree for this parameter
        /// </summary>
        IValueRecord ValueRecord { get; }

        /// <summary>
        /// Gets the Parameter Code for this parameter
        /// </summary>
        string ParameterCode { get; }

        /// <summary>
        /// Gets a collection of texts loaded with the parameter
        /// </summary>
        ReadOnlyCollection<ITextPropertyValue> Texts { get; }
        
        /// <summary>
        /// Gets the language id of the required language or "default" if no translation to the required language exist.
        /// </summary>
        string Language { get; }
        /// <summary>
        /// Returns a copy of the definition as object, so callers must cast it.
        /// </summary>
        object Clone();
    }

    /// <summary>
    /// Builds a value record tree. Each Build method starts the root record of one record kind and
    /// returns that kind's builder. Only one root is meaningful for each definition.
    /// </summary>
    internal interface IParameterDefinitionBuilder
    {
        IScalarRecordBuilder BuildScalarDefinition();

        IEnumRecordBuilder BuildEnumDefinition();

        IStringRecordBuilder BuildStringDefinition();

        IBitFieldRecordBuilder BuildBitFieldDefinition();

        IStructRecordBuilder BuildStructDefinition();

        IArrayRecordBuilder BuildArrayDefinition();

        IBlobRecordBuilder BuildBlobDefinition();

        IBoolRecordBuilder BuildBoolDefinition();
        
        /// <summary>
        /// Returns the record assembled by the builder that was started last. Call it after the
        /// builder has been filled.
        /// </summary>
        IValueRecord ConstructParameterDefinition();
    }
}
