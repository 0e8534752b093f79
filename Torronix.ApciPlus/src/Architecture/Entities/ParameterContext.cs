/*
 * Holds a set of writable (requested) parameters, a set of read-only related parameters and
 * Less/Greater relations between parameter codes, and uses them for two jobs. IsValid checks a
 * proposed number against a scalar record's own limits. It then tightens Min and Max through
 * GetMinValue and GetMaxValue, which follow relations to other parameters and convert their values
 * into the target's unit. ApplyDisplayConditions parses each requested parameter's display
 * condition and evaluates it against this same object as an IEvaluationContext, whose GetValue
 * resolves operands by code or by struct, array and bit-field paths. Scope decides which of the
 * two jobs may run, and the vehicle or node reference may be set only once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torronix.ApciPlus.Architecture.Conditions;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Entities
{
    /// <summary>
    /// The ParameterContext supports Validation, Relations and Display Condition features.
    /// </summary>
    /// <remarks>
    /// It will have one of three execution scopes:<br/>
    /// <see cref="ParameterContextScope.Display"/>: Only Display Conditions may be evaluated on owned parameters.<br/>
    /// <see cref="ParameterContextScope.Validation"/>: Only Validation of Number values against Min/Max may be done on owned parameters.<br/>
    /// <see cref="ParameterContextScope.Complete"/>: All functions are enabled, but input may be editable only for Number parameters.<br/>
    /// </remarks>
    [Serializable()]
    public class ParameterContext : IEvaluationContext, IParameterContext
    {
        /// <summary>
        /// Set only through VehicleRef, whose setter also fixes contextType to Vehicle.
        /// </summary>
        private IVehicle vehicleRef;
        private INode nodeRef;
        /// <summary>
        /// Both reference setters compare this against Unspecified; once either setter has changed
        /// it, any later set of either reference throws.
        /// </summary>
        private ParameterContextType contextType;
        /// <summary>
        /// The setter does no check; IsValid rejects Display, and ApplyDisplayConditions accepts
        /// only Display or Complete, so Complete is the one scope that allows both.
        /// </summary>
        private ParameterContextScope scope;

        /// <summary>
        /// Less/Greater pairs of parameter codes, read by GetMinValue and GetMaxValue to find the
        /// parameters that bound a given one.
        /// </summary>
        internal RelationCollection relations;
        /// <summary>
        /// Lookup-only parameters; AddRelatedParameters and AddRequestedParameters keep codes that
        /// are already requested out of this list.
        /// </summary>
        internal RelatedParameterCollection relatedParameters;
        /// <summary>
        /// Writable parameters; GetParameter looks here before the related list, and IsValid and
        /// ApplyDisplayConditions act only on this list.
        /// </summary>
        internal RequestedParametersCollection requestedParameters;

        /// <summary>
        /// Default constructor, to be used for temporary Conditional Boundary checks. See <see cref="ParameterContextFactory.CreateTemporaryContextForConditionalBoundaries"/>. 
        /// </summary>
        public ParameterContext()
        {
            // Every collection starts empty, so later lookups and Add calls need no null checks.
            this.relatedParameters = new RelatedParameterCollection(new List<IParameter>());
            this.requestedParameters = new RequestedParametersCollection(new List<IParameter>());
            this.relations = new RelationCollection(new List<Relation>());
        }

        /// <summary>
        /// Standard constructor, to be used by sub systems. See <see cref="Storage.ParameterStorage.CreateParameterContext(IList{string})"/>. 
        /// </summary>
        /// <param name="relatedParameters"></param>
        /// <param name="requestedParameters"></param>
        /// <param name="relations"></param>
        public ParameterContext(IList<IParameter> relatedParameters, IList<IParameter> requestedParameters, IList<Relation> relations)
        {
            // The given lists are wrapped as they are; nothing here removes codes that appear in
            // both the related and the requested list.
            this.relatedParameters = new RelatedParameterCollection(relatedParameters);
            this.requestedParameters = new RequestedParametersCollection(requestedParameters);
            this.relations = new RelationCollection(relations);
        }

        /// <summary>
        /// Please note, we just list sizes here, not all parameters and relations.
        /// </summary>
        /// <returns>A string detailing the sizes of each ParameterContext constituent.</returns>
        public override string ToString()
        {
            return "{" + $"Requested.Count: {this.RequestedParameters.Count()}, Related.Count: {this.RelatedParameters.Count}, Relations.Count: {this.Relations.Count}" + "}";
        }

        /// <summary>
        /// With verbose set, lists the requested and related parameter codes and each relation's
        /// string form through ApiLogger.FormatWithCount; otherwise it uses the count-only form.
        /// </summary>
        public string ToString(bool verbose)
        {
            if (verbose)
            {
                return $"{ApiLogger.FormatWithCount("requested", requestedParameters.Select(p => p.Id.Code))}, {ApiLogger.FormatWithCount("related", relatedParameters.Select(p => p.Id.Code))}, {ApiLogger.FormatWithCount("relations", relations.Select(r => r.ToString()))}";
            }
            else
            {
                return ToString();
            }
        }

        /// <summary>
        /// Relations between parameters registered in this context.
        /// </summary>
        public ReadOnlyCollection<Relation> Relations => this.relations.AsReadOnly();

        /// <summary>
        /// Replaces the whole relation collection rather than merging into it.
        /// </summary>
        internal void SetRelations(RelationCollection value)
        {
            this.relations = value;
        }

        /// <summary>
        /// Appends to the current collection, so relations added earlier stay in force.
        /// </summary>
        internal void AddRelations(IEnumerable<Relation> relations)
        {
            this.relations.Add(relations);
        }

        /// <summary>
        /// All parameters that are referenced from relations but not part of the RequestedParameters.
        /// These can not be written to, but value lookup is possible for Min/Max relation calculations, and Display Condition evaluations.
        /// </summary>
        public ReadOnlyCollection<IParameter> RelatedParameters => this.relatedParameters.AsReadOnly();

        /// <summary>
        /// Replaces the collection wholesale, without the filter against requested codes that
        /// AddRelatedParameters applies.
        /// </summary>
        internal void SetRelatedParameters(RelatedParameterCollection value)
        {
            this.relatedParameters = value;
        }

        /// <summary>
        /// Example: with requested {A} and incoming {A, B}, only B is added, so through this path a
        /// code never sits in both lists.
        /// </summary>
        internal void AddRelatedParameters(IEnumerable<IParameter> parameters)
        {
            // Related parameters should not include those in the requested parameter list!
            this.relatedParameters.Add(parameters.Where(p => this.requestedParameters.Contains(p.Id.Code) == false).ToList());
        }

        /// <summary>
        /// All parameters that are part of this context (read/write).
        /// </summary>
        public ReadOnlyCollection<IParameter> RequestedParameters => this.requestedParameters.AsReadOnly();

        /// <summary>
        /// Can be set once; the setter records the context type, so afterwards NodeRef can no
        /// longer be set either, and a second set of either throws InvalidOperationException.
        /// </summary>
        internal IVehicle VehicleRef
        {
            get
            {
                return this.vehicleRef;
            }
            set
            {
                if (this.contextType == ParameterContextType.Unspecified)
                {
                    this.vehicleRef = value;
                    this.contextType = ParameterContextType.Vehicle;
                }
                else
                {
                    throw new InvalidOperationException("Can only be set once.");
                }
            }
        }

        /// <summary>
        /// Mirrors VehicleRef: whichever of the two is set first decides ContextType for the life
        /// of the object.
        /// </summary>
        internal INode NodeRef
        {
            get
            {
                return this.nodeRef;
            }
            set
            {
                if (this.contextType == ParameterContextType.Unspecified)
                {
                    this.nodeRef = value;
                    this.contextType = ParameterContextType.Node;
                }
                else
                {
                    throw new InvalidOperationException("Can only be set once.");
                }
            }
        }

        /// <summary>
        /// The <see cref="ParameterContextType">context type</see> of the context. (Node/Vehicle)
        /// </summary>
        public ParameterContextType ContextType => this.contextType;

        /// <summary>
        /// The <see cref="ParameterContextScope">scope</see> of the context. (Display/Validation/Complete)
        /// </summary>
        public ParameterContextScope Scope { get => scope; set => scope = value; }

        /// <summary>
        /// Replaces the requested collection; unlike AddRequestedParameters, it does not remove
        /// matching codes from the related list.
        /// </summary>
        internal void SetRequestedParameters(RequestedParametersCollection value)
        {
            this.requestedParameters = value;
        }

        /// <summary>
        /// Adds first, then removes matching codes from the related list, so a related parameter
        /// becomes writable. The sequence is enumerated twice, so it must yield the same items both
        /// times.
        /// </summary>
        internal void AddRequestedParameters(IEnumerable<IParameter> parameters)
        {
            // Add the parameters as requested parameter, remove from related list if exists there as well (prio to requested)
            this.requestedParameters.Add(parameters);
            foreach (var p in parameters)
            {
                var related = this.relatedParameters.Get(p.Id.Code);
                if (related != null)
                {
                    this.relatedParameters.Remove(related);
                }
            }
        }

        /// <summary>
        /// Unknown codes are skipped silently, and a removed requested parameter is not moved back
        /// into the related list.
        /// </summary>
        internal void RemoveRequestedParameters(List<string> paramCodes)
        {
            foreach (var code in paramCodes)
            {
                var p = requestedParameters.Get(code);
                if (p != null)
                {
                    requestedParameters.Remove(p);
                }
            }
        }

        /// <summary>
        /// Works like RemoveRequestedParameters, but on the related list; codes that are not found
        /// are ignored.
        /// </summary>
        internal void RemoveRelatedParameters(List<string> paramCodes)
        {
            foreach (var code in paramCodes)
            {
                var p = relatedParameters.Get(code);
                if (p != null)
                {
                    relatedParameters.Remove(p);
                }
            }
        }

        /// <summary>
        /// Verify that the given value is valid for the given parameter (i.e. not outside the Min-Max boundaries).<br/>
        /// <b>Limited to Whole-value or Element-value editing only, and current lack support for nested Array or Struct traversals.</b><br/>
        /// I.e. <paramref name="paramPath"/> may not contain '.', '[' or ':'
        /// </summary>
        /// <param name="paramPath">The path to the parameter that the new value should be validated against.</param>
        /// <param name="newValue">The new value to verify against Min/Max boundary conditions</param>
        /// <param name="result">The <see cref="ValidationResult">validation result</see></param>
        /// <returns>A value indicating if the new value is valid for the parameter.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown if the given parameter code can not be found in this context.
        /// </exception>
        /// <exception cref="UnitNotSupportedException">
        /// Thrown if the unit can not be fetched from the current session.
        /// </exception>
        /// <exception cref="Exception">
        /// Thrown if the given paramPath contains '.', '[' or ':' (i.e. traversal through Struct, Array or Bit Field).<br/>
        /// Thrown if the number of decimals could not be parsed to an integer value.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the Min or Max value could not be determined from the given parameter.
        /// </exception>
        public bool IsValid(string paramPath, PrimitiveValue newValue, out ValidationResult result)
        {
            // Disallow this feature for display-only contexts
            if (this.Scope == ParameterContextScope.Display)
            {
                throw new InvalidOperationException($"This context does not support validation, it has Scope {nameof(ParameterContextScope.Display)} only!");
            }
            // Only whole-value codes are accepted; the checks run in order, so a path that holds
            // both '.' and '[' gets the '.' message.
            if (paramPath.Contains("."))
            {
                throw new Exception("Parameter Paths not yet supported.");
            }
            if (paramPath.Contains("["))
            {
                throw new Exception("Parameter Paths with array index not yet supported.");
            }
            if (paramPath.Contains(":"))
            {
                throw new Exception("Parameter Paths with ':' not yet supported.");
            }
            // Only requested parameters can be validated; a code found only in the related list
            // gives TargetParamNotPartOfContext instead of an exception.
            var param = requestedParameters.Get(paramPath);
            if (param == null)
            {
                result = ValidationResult.TargetParamNotPartOfContext;
                return false;
            }
            // Records that are not IPrimitiveRecord skip every check and are reported valid with
            // result None.
            if (param.Value is IPrimitiveRecord pr)
            {
                // Scalars get the record's own check first and then the Min/Max tightened by
                // relations; other primitive records rely on their own IsValid alone.
                if (pr is IScalarRecord scalar)
                {
                    // This check also includes valid Enum value verification 
                    if (scalar.IsValid(newValue, out result))
                    {
                        // Both limits are computed before any comparison; a boundary code found in
                        // neither list makes these calls throw InvalidOperationException instead
                        // of returning false.
                        PrimitiveValue min = GetMinValue(param);
                        PrimitiveValue max = GetMaxValue(param);
                        // Values are compared as double after explicit conversion, and Max is
                        // tested first. Example: own range 0..100 and a Less-side parameter at 20
                        // give min 20; a new value of 10 passes the max test, then fails the min
                        // test with NewValueIsLessThanMin.
                        if (MinMaxValidator.IsGreaterThanMax((double)newValue, (double)max))
                        {
                            {
                                result = ValidationResult.NewValueIsGreaterThanMax;
                                return false;
                            }
                        }
                        else if (MinMaxValidator.IsLessThanMin((double)newValue, (double)min))
                        {
                            {
                                result = ValidationResult.NewValueIsLessThanMin;
                                return false;
                            }
                        }
                        result = ValidationResult.None;
                        return true;
                    }
                    // result keeps the reason that scalar.IsValid set.
                    return false;
                }
                else
                {
                    return pr.IsValid(newValue, out result);
                }
            }
            result = ValidationResult.None;
            return true;
        }

        /// <summary>
        /// Applies Display Condition evaluation to all Requested Parameters.
        /// </summary>
        /// <returns>A list of Parameter Exceptions that occured during evaluation.</returns>
        public List<ParameterException> ApplyDisplayConditions()
        {
            var paramErrors = new List<ParameterException>();
            // Scope is checked before any parameter is touched, so a Validation-only context
            // changes no visibility.
            if (this.Scope != ParameterContextScope.Display && this.Scope != ParameterContextScope.Complete)
            {
                throw new InvalidOperationException("This context only supports Validation!");
            }
            foreach (var param in this.RequestedParameters)
            {
                // A null or empty condition always means visible.
                if (!string.IsNullOrEmpty(param.DisplayCondition))
                {
                    // Parse runs outside the try block, so a parse exception leaves this method;
                    // only evaluation exceptions are caught and collected.
                    var expression = ExpressionParser.Parse(param.DisplayCondition);
                    try
                    {
                        // The expression reads its operands back through
                        // IEvaluationContext.GetValue on this object. A null result counts as
                        // hidden, and a non-bool result throws on the cast and is caught below.
                        param.GUIVisible = (bool)(expression.Evaluate(this, true) ?? false);
                    }
                    catch (Exception ex)
                    {
                        // A failed evaluation hides the parameter and records the error with the
                        // related parameter set attached; the loop then goes on with the next
                        // parameter.
                        paramErrors.Add(new ParameterException(param.Id, new DisplayConditionEvaluationException(this.relatedParameters, $"Failed to evaluate display condition. Reason: {ex.Message}", ex)));
                        param.GUIVisible = false;
                    }
                }
                else
                {
                    param.GUIVisible = true;
                }
            }
            return paramErrors;
        }

        /// <summary>
        /// Starts from the record's own MinValue and raises it to the largest value among
        /// parameters that relations put on the Less side of this one. Example: own min 0, and
        /// relations (Less A, Greater P) and (Less B, Greater P) with A at 5 and B at 12, give a
        /// min of 12 for P.
        /// </summary>
        internal PrimitiveValue GetMinValue(IParameter param)
        {
            Relation[] rels = this.relations.GetRelations(param.Id.Code);
            // Only supported for Simple parameters
            if (!(param.Value is IScalarRecord))
            {
                throw new Exception($"Only supported for ElementType parameters");
            }
            var boundaries = GetMinBoundaries(rels, param.Id.Code);
            PrimitiveValue minValue = ((IScalarRecord)param.Value).MinValue;

            var mainParam = (IScalarRecord)param.Value;
            var allLessRelevantParameters = boundaries;
            foreach (var boundary in allLessRelevantParameters)
            {
                var other = this.relatedParameters.GetParameter(boundary);
                // The related list is looked up first; the requested list is consulted only when
                // that yields null, because UnitConvertIfNeeded returns null for a missing
                // parameter.
                var otherValue = UnitConvertIfNeeded(mainParam, other);
                if (otherValue == null)
                {
                    var def = this.requestedParameters.GetParameter(boundary);
                    otherValue = UnitConvertIfNeeded(mainParam, def);
                }
                if (otherValue != null)
                {
                    minValue = this.Max(minValue, otherValue);
                }
                else
                {
                    // A boundary code that is in neither list is an error and is not ignored.
                    throw new InvalidOperationException("Related parameter not found in context.");
                }
            }
            return minValue;
        }

        /// <summary>
        /// Mirrors GetMinValue: starts from the record's MaxValue and lowers it to the smallest
        /// value among parameters on the Greater side of relations with this one. Example: own max
        /// 100 and a Greater-side parameter at 80 give a max of 80.
        /// </summary>
        internal PrimitiveValue GetMaxValue(IParameter param)
        {
            var rels = this.relations.GetRelations(param.Id.Code);
            // Only supported for Simple parameters
            if (!(param.Value is IScalarRecord))
            {
                throw new Exception($"Only supported for simple scalar type parameters");
            }
            var boundaries = this.GetMaxBoundaries(rels, param.Id.Code);
            var maxValue = ((IScalarRecord)param.Value).MaxValue;

            var mainParam = (IScalarRecord)param.Value;
            var allLessRelevantParameters = boundaries;
            foreach (var boundary in allLessRelevantParameters)
            {
                var other = this.relatedParameters.GetParameter(boundary);
                var otherValue = UnitConvertIfNeeded(mainParam, other);
                if (otherValue == null)
                {
                    var def = this.requestedParameters.GetParameter(boundary);
                    otherValue = UnitConvertIfNeeded(mainParam, def);
                }
                if (otherValue != null)
                {
                    maxValue = this.Min(maxValue, otherValue);
                }
                else
                {
                    throw new InvalidOperationException("Related parameter not found in context.");
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Returns null when either record is missing, which tells callers to try the next list.
        /// With equal units the other value is returned as is; otherwise UnitConverter converts it
        /// from the other record's unit into the main one, using the other record's number of
        /// decimals.
        /// </summary>
        private static PrimitiveValue UnitConvertIfNeeded(IScalarRecord mainParam, IScalarRecord other)
        {
            if (mainParam == null || other == null)
            {
                return null;
            }
            if (mainParam.Unit.Equals(other.Unit))
            {
                return other.Value;
            }
            var unitConverter = new UnitConverter();
            return unitConverter.Convert(other.Value, other.Unit, mainParam.Unit, other.NumberOfDecimals).Value;
        }

        /// <summary>
        /// Collects the Less-side codes of relations whose Greater side is code; these become lower
        /// bounds. An empty relation array gives an empty list, so only the record's own MinValue
        /// applies.
        /// </summary>
        internal List<string> GetMinBoundaries(Relation[] paramRelations, string code)
        {
            List<string> lesserThanList = new List<string>();
            foreach (var rel in paramRelations)
            {
                if (rel.Greater == code)
                {
                    lesserThanList.Add(rel.Less);
                }
            }
            return lesserThanList;
        }

        /// <summary>
        /// Opposite direction: the Greater-side codes of relations whose Less side is code become
        /// upper bounds.
        /// </summary>
        internal List<string> GetMaxBoundaries(Relation[] paramRelations, string code)
        {
            List<string> greaterThanList = new List<string>();
            foreach (var rel in paramRelations)
            {
                if (rel.Less == code)
                {
                    greaterThanList.Add(rel.Greater);
                }
            }
            return greaterThanList;
        }

        /// <summary>
        /// Returns the larger of the two; on a tie pv2 is returned.
        /// </summary>
        private PrimitiveValue Max(PrimitiveValue pv1, PrimitiveValue pv2)
        {
            if (pv1 <= pv2)
            {
                return pv2;
            }
            return pv1;
        }

        /// <summary>
        /// Returns the smaller of the two; on a tie, or when pv1 is missing (no limit), pv2 is
        /// returned.
        /// </summary>
        private PrimitiveValue Min(PrimitiveValue pv1, PrimitiveValue pv2)
        {
            if (pv1 == null || pv1 >= pv2)
            {
                return pv2;
            }
            return pv1;
        }

        /// <summary>
        /// Gives the codes that bound code from below, without reading their values.
        /// </summary>
        public List<string> GetMinParameters(string code)
        {
            var paramRelations = this.relations.GetRelations(code);
            return GetMinBoundaries(paramRelations, code);
        }

        /// <summary>
        /// Gives the codes that bound code from above, without reading their values.
        /// </summary>
        public List<string> GetMaxParameters(string code)
        {
            var paramRelations = this.relations.GetRelations(code);
            return GetMaxBoundaries(paramRelations, code);
        }

        /// <summary>
        /// New lists are built from the three collections, but the parameter objects are the same
        /// references, so value changes show in both contexts. Type, references and scope are
        /// assigned to the fields directly, which bypasses the one-shot setters.
        /// </summary>
        public object Clone()
        {
            return new ParameterContext(this.RelatedParameters.ToList(), this.RequestedParameters.ToList(), this.Relations.ToList()) { contextType = contextType, vehicleRef = vehicleRef, nodeRef = nodeRef, scope = scope };
        }

        #region IEvaluationContext

        /// <summary>
        /// Expressions may only read from this context; adding variables always throws.
        /// </summary>
        void IEvaluationContext.Add(IContextVariable var)
        {
            throw new InvalidOperationException($"{nameof(IEvaluationContext.Add)} is not supported by {nameof(ParameterContext)}");
        }

        /// <summary>
        /// Not supported by this evaluation context, always throws.
        /// </summary>
        /// <see cref="IEvaluationContext.SetValue(string, object)"/>
        bool IEvaluationContext.SetValue(string variable, object value)
        {
            throw new InvalidOperationException($"{nameof(IEvaluationContext.SetValue)} is not supported by {nameof(ParameterContext)}");
        }

        /// <summary>
        /// Be wary of version mismatches where the target parameter is missing, generating exceptions in this method.
        /// </summary>
        /// <see cref="IEvaluationContext.GetValue(string)"/>
        object IEvaluationContext.GetValue(string variable)
        {
            // A code without '.', '[' or ':' is a simple variable; here a missing parameter
            // throws, while the complex branch returns null.
            if (!variable.Contains(".") && !variable.Contains("[") && !variable.Contains(":"))
            {
                // simple variable
                var param = GetParameter(variable);
                if (param == null)
                {
                    throw new ArgumentException($"Parameter '{variable}' not found!");
                }
                // A simple code that names a non-primitive record falls through to the exception
                // at the end.
                if (param.Value.IsPrimitive)
                {
                    IPrimitiveRecord primitive = (IPrimitiveRecord)param.Value;
                    // Native-unit scalar records give their DefaultValue rather than their Value.
                    if (primitive is INativeUnitScalarRecord nuEnum)
                    {
                        return nuEnum.DefaultValue.Value;
                    }
                    return primitive.Value.Value; // Primitive values are not ValueType, thus this is not a double-boxing operation.
                }
            }
            else
            {
                // complex variable
                var nameParts = variable.Split(new string[] { ".", "[", "]", ":" }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting on every delimiter puts the parameter code first; a variable made only
                // of delimiters gives no parts and returns null.
                if (nameParts.Length == 0)
                {
                    return null;
                }
                // Example: 'S.Arr[2]' splits into S, Arr and 2; only the first part is used here,
                // and the rest is walked from the raw string.
                var paramName = nameParts[0];
                var parameter = GetParameter(paramName);
                if (parameter == null)
                {
                    return null;
                }
                // Each record kind looks for the first position of its own delimiter; when kind
                // and delimiter don't match, no branch returns and the checks below or the final
                // throw apply.
                if (parameter.Value.IsStruct)
                {
                    int pathStart = variable.IndexOf(".");
                    if (pathStart >= 0)
                    {
                        // Example: 'S.Sub.X' passes 'Sub.X' on.
                        return GetStructMemberValue(parameter.Value, variable.Substring(pathStart + 1), variable);
                    }
                }
                if (parameter.Value.IsArray)
                {
                    int pathStart = variable.IndexOf("[");
                    if (pathStart >= 0)
                    {
                        // Example: 'Arr[2]' passes '2]' on, and GetArrayItemValue reads the index
                        // up to ']'.
                        return GetArrayItemValue(parameter.Value, variable.Substring(pathStart + 1), variable);
                    }
                }
                if (parameter.Value.IsBitField)
                {
                    int pathStart = variable.IndexOf(":");
                    if (pathStart >= 0)
                    {
                        // Example: 'B:Flag' passes 'Flag' on.
                        return GetBitFieldMemberValue(parameter.Value, variable.Substring(pathStart + 1), variable);
                    }
                }
                if (parameter.Value.IsPrimitive)
                {
                    throw new ArgumentException($"Parameter '{paramName}' is not a Complex parameter, can't be referenced like '{variable}'!");
                }
                if (parameter.Value.IsBlob)
                {
                    throw new ArgumentException($"Parameter '{paramName}' is a Blob parameter, not supported as Display Condition or Relation");
                }
            }
            throw new ArgumentException($"Display condition operand '{variable}' is not a Primitive record!");
        }

        /// <summary>
        /// A leading '$' is stripped, so '$A' and 'A' find the same parameter, and a requested
        /// parameter hides a related one with the same code.
        /// </summary>
        private IParameter GetParameter(string parameterCode)
        {
            parameterCode = parameterCode.TrimStart('$');
            IParameter param = requestedParameters.Get(parameterCode);
            if (param == null)
            {
                // Try related parameters
                param = relatedParameters.Get(parameterCode);
            }
            if (param != null)
            {
                return param;
            }
            return null;
        }

        /// <summary>
        /// Walks one struct level per call. Example: for 'Sub.X' the member name 'Sub' ends at the
        /// first '.'; Sub is a struct, so the call recurses with 'X', which ends the path and
        /// returns X's primitive value. Unknown member names return null, and a last member that is
        /// not primitive throws.
        /// </summary>
        private object GetStructMemberValue(IValueRecord valueRecord, string remainingPath, string completePath)
        {
            if (!valueRecord.IsStruct)
            {
                return null;
            }
            var structRecord = valueRecord as IStructRecord;
            if (structRecord != null)
            {
                if (remainingPath.StartsWith("."))
                {
                    // Trim removes '.' at both ends, which covers a path that starts with '.'
                    // after an array index, such as '.X'.
                    remainingPath = remainingPath.Trim('.');
                }

                int nextPathStart = remainingPath.IndexOf(".");
                int nextPathArray = remainingPath.IndexOf("[");
                int nextPathBitfield = remainingPath.IndexOf(":");
                if (nextPathStart == -1 && nextPathArray == -1 && nextPathBitfield == -1) //this means we reached the end, now find the value to be compared with from the structRecord.Members dictionary
                {
                    if (!structRecord.Members.ContainsKey(remainingPath))
                    {
                        return null;
                    }
                    var child = structRecord.Members[remainingPath];
                    if (!(child.ValueRecord).IsPrimitive)
                    {
                        throw new ArgumentException($"Display condition operand '{completePath}' is not a Primitive record!");
                    }
                    var primitive = child.ValueRecord as IPrimitiveRecord;
                    if (primitive == null)
                    {
                        return null;
                    }
                    return primitive.Value.Value; //Primitive values are not ValueType, thus this is not a double-boxing operation.
                }
                else //if TestStruct.SubStruct.Subvariable otherwise TestStruct.Subvariable
                {
                    // The nearest delimiter ends the member name, and GetMinIndex ignores the -1
                    // entries. The substring that is passed on starts after the delimiter that
                    // matches the child's record kind.
                    int minFirstDelimiter = GetMinIndex(new int[] { nextPathStart, nextPathArray, nextPathBitfield });
                    string remainingPathTest = remainingPath.Substring(0, minFirstDelimiter);
                    if (!structRecord.Members.ContainsKey(remainingPathTest))
                    {
                        return null;
                    }
                    var child = structRecord.Members[remainingPathTest];
                    if (child.ValueRecord.IsStruct)
                    {
                        return GetStructMemberValue(child.ValueRecord, remainingPath.Substring(nextPathStart + 1), completePath);
                    }
                    if (child.ValueRecord.IsArray)
                    {
                        return GetArrayItemValue(child.ValueRecord, remainingPath.Substring(nextPathArray + 1), completePath);
                    }
                    if (child.ValueRecord.IsBitField)
                    {
                        return GetBitFieldMemberValue(child.ValueRecord, remainingPath.Substring(nextPathBitfield + 1), completePath);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the smallest non-negative entry, or Int32.MaxValue if all are -1; the caller
        /// only gets here when at least one delimiter was found.
        /// </summary>
        private int GetMinIndex(int[] indexes)
        {
            int min = Int32.MaxValue;
            foreach (int index in indexes)
            {
                if (index >= 0 && index < min)
                {
                    min = index;
                }
            }
            return min;
        }

        /// <summary>
        /// Reads the index from the start of the path up to the first ']'. Example: '1].X' gives
        /// index 1; for primitive elements the item's value is returned at once, otherwise '.X'
        /// goes to the walker for the element's kind. A non-numeric index returns null.
        /// </summary>
        private object GetArrayItemValue(IValueRecord valueRecord, string remainingPath, string completePath)
        {
            if (!valueRecord.IsArray)
            {
                return null;
            }
            var arrayRecord = valueRecord as IArrayRecord;
            //remainingPath is [i], completePath is TestStruct.[i]
            if (remainingPath.StartsWith("["))
            {
                // Strips a leading '[' so the index starts at position 0.
                remainingPath = remainingPath.Trim('[');
            }
            int index = 0;
            if (!Int32.TryParse(remainingPath.Substring(0, remainingPath.IndexOf(']')), out index))
            {
                return null;
            }
            if (arrayRecord.ElementType.IsPrimitive)
            {
                var primitive = arrayRecord[index] as IPrimitiveRecord;
                if (primitive == null)
                {
                    return null;
                }
                return primitive.Value.Value; //Primitive values are not ValueType, thus this is not a double-boxing operation.
            }
            // For non-primitive elements the path must go on past ']'; ending at the element
            // throws, because only primitives can be operands.
            if (remainingPath.Substring(remainingPath.IndexOf(']') + 1) == "")
            {
                throw new ArgumentException($"Display condition operand '{completePath}' is not a Primitive record!");
            }
            else
            {
                if (arrayRecord.ElementType.IsArray)
                {
                    return GetArrayItemValue(arrayRecord[index], remainingPath.Substring(remainingPath.IndexOf(']') + 1), completePath);
                }
                if (arrayRecord.ElementType.IsStruct)
                {
                    return GetStructMemberValue(arrayRecord[index], remainingPath.Substring(remainingPath.IndexOf(']') + 1), completePath);
                }
                if (arrayRecord.ElementType.IsBitField)
                {
                    return GetBitFieldMemberValue(arrayRecord[index], remainingPath.Substring(remainingPath.IndexOf(']') + 1), completePath);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the primitive value of the enum record of the member named after ':', which must
        /// exist in Members.
        /// </summary>
        private object GetBitFieldMemberValue(IValueRecord valueRecord, string remainingPath, string completePath)
        {
            if (!valueRecord.IsBitField)
            {
                return null;
            }
            var bitFieldRecord = valueRecord as IBitFieldRecord;
            if (bitFieldRecord == null)
            {
                return null;
            }
            if (remainingPath.StartsWith(":"))
            {
                remainingPath = remainingPath.Trim(':');
            }
            return ((IPrimitiveRecord)bitFieldRecord.Members[remainingPath].EnumRecord).Value.Value;
        }
        #endregion
    }
}
