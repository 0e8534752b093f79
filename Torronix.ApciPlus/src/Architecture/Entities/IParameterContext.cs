/*
 * Declares a parameter context: the relations between parameters, the parameters related and
 * requested, and the checks built on them. IsValid tests a proposed value at a parameter path and
 * hands back its outcome through the out ValidationResult, and ApplyDisplayConditions returns any
 * parameter exceptions as a list.
 */
using System;
using Torronix.ApciPlus.Architecture.ValueRecord;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring;

namespace Torronix.ApciPlus.Architecture.Entities
{
  public interface IParameterContext
  {
    string ToString();

    string ToString(Boolean verbose);

    ReadOnlyCollection<Relation> Relations { get; }

    ReadOnlyCollection<IParameter> RelatedParameters { get; }

    ReadOnlyCollection<IParameter> RequestedParameters { get; }

    ParameterContextType ContextType { get; }

    /// <summary>
    /// Scope can be set, while ContextType is read only; ParameterContextScope tells how much
    /// display and validation work the context covers.
    /// </summary>
    ParameterContextScope Scope { set; get; }

    Boolean IsValid(String paramPath, PrimitiveValue newValue, out ValidationResult result);

    List<ParameterException> ApplyDisplayConditions();

    List<String> GetMinParameters(String code);

    List<String> GetMaxParameters(String code);

    object Clone();
  }
}
