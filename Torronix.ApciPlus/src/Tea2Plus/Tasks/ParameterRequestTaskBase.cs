/*
 * Builds the results of a parameter request from several subtasks: definitions, bindings (with a
 * second, coupled binding set), presentations, diagnostic object groups, security data, read
 * values, relation data and translation. The task fields are protected, and each stays null until
 * something assigns it. Which of them are set decides the path that GetResult and PopProgressItems
 * take. GetResult combines the completed results through the shared ParameterBuilder, caches the
 * combination, and then applies relation, coupling and display-condition handling to the
 * ParameterContext. PopProgressItems hands out partial results under Lock from private "unpopped"
 * copies that shrink as parameters are emitted, and holds back related or conditional parameters
 * until the task is done. GetProgress weighs the subtasks by fixed percentages.
 */
namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Architecture;
    using Architecture.Commands.ParameterRequest;
    using Architecture.Entities;
    using Architecture.Tasks;
    using Architecture.ValueRecord;
    using Commands;
    using Communication.Iso15765.ApplicationLayer;
    using Entities;
    using Error;
    using Extensions;
    using Logging;
    using Results;
    using Utilities;
    using ValueRecord;
    using static Checking.Check;

    /// <summary>
    /// Runs its child tasks in sequence; child tasks are appended with Add, and the value and
    /// database work can be nested in one parallel set built by EnsureParallelTask.
    /// </summary>
    internal class ParameterRequestTaskBase : SequentialTaskSet
    {
        /// <summary>
        /// Labels that InitMonitoring gives to the four time measurements reserved on the
        /// TimeMonitor.
        /// </summary>
        protected const string PopItemsMeasurementName = "PopProgressItem total";
        protected const string PopValuesMeasurementName = "PopProgressItem pop values";
        protected const string TryCreateMeasurementName = "PopProgressItem try create";
        protected const string GetResultMeasurementName = "GetResult";
        /// <summary>
        /// Progress weights used by GetProgress; with every subtask present they add up to 1 + 5 +
        /// 4 + 80 + 10 = 100.
        /// </summary>
        private const int DogFilterPercentage = 1;
        private const int PresentationTaskPercentage = 5;
        private const int BindingTaskPercentage = 4;
        private const int ReadValuesPercentage = 80;
        private const int DbSequentialPercentage = 10;

        protected readonly IDiagnosticServices appLayer;
        protected readonly ushort sa;
        protected ParameterAccessType preferredAccess;
        protected IParameterDataSource       parameterDataSource;
        protected readonly ISecuritySource securitySource;
        protected readonly ITextDataSource textDataSource;
        protected readonly IDiagnosticObjectGroupDataSource           diagnosticObjectGroupDataSource;
        protected readonly IParameterCodesSource ParameterCodeSource;
        protected readonly IParameterProperties  parameterProperties;
        /// <summary>
        /// When true, GetResult throws the first failure or returns null until the task is
        /// Completed, and AddRequestedValuesToResult rethrows parameter errors instead of
        /// collecting them.
        /// </summary>
        protected bool abortOnError;
        protected IVehicle vehicle;
        /// <summary>
        /// Set only when ReadRelatedValues is absent, so with ReadRelatedValues values are read
        /// just for codes in parameterToRetrieveValuesFor, even if ReadValue is also set.
        /// </summary>
        protected bool                     shallReadValues;
        /// <summary>
        /// Passed to GetParameterWithOnlyDefinition when parameters are built from definitions
        /// alone.
        /// </summary>
        protected bool                     areTextsTranslated;
        protected ParameterContext         parameterContext;
        protected IFilterExpression<IParameterFilter>           filter;
        protected Fingerprint fingerprint;
        protected ParameterBuilder         parameterBuilder;
        protected bool         readRelatedValues;
        protected bool  optimizeRanges;
        /// <summary>
        /// With readRelatedValues, only the codes in this list get their values requested and
        /// decoded; the lookup is an exact, case-sensitive Contains.
        /// </summary>
        protected IList<string> parameterToRetrieveValuesFor = new List<string>();
        protected IList<string> requestedParameters          = new List<string>();

        protected ICommandControl commandControl;
        protected ParameterBindingTask    bindingTask;
        protected ParameterBindingTask secondBindingTask;
        protected ParameterDefinitionTask definitionTask;
        protected ParallelTaskSet parallelTaskSet;
        protected ParameterPresentationTask presentationTask;
        protected ParameterDiagnosticObjectsGroupsTask diagnosticObjectGroupsTask;
        protected SecurityDataTask         securityDataTask;
        protected ReadDataTask         readDataTask;
        protected TranslationTask      translationTask;
        /// <summary>
        /// InitiateReadingOfValues does not use this; AddToTranslationTexts adds to it without a
        /// null check, so it must be created before GetTextsFromTasks runs.
        /// </summary>
        protected List<ITextPropertyValue> textsForTranslation;
        protected ParameterRelationDataTask  parameterRelationDataTask;
        protected TranslateGroupFilterTask        translateGroupFilterTask;
        /// <summary>
        /// Collects every parameter PopProgressItems has built, before the related, coupled and
        /// postponed ones are filtered out; created on the first pop.
        /// </summary>
        protected List<Tea2PlusParameter>  resultParameters;
        /// <summary>
        /// Point and measurement indexes of -1 mean "not reserved yet"; InitMonitoring assigns real
        /// indexes once and uses popItemsMeasurement.Start &gt;= 0 to tell that it already ran.
        /// </summary>
        protected Measurement              popItemsMeasurement = new Measurement(-1, -1, -1);
        protected Measurement              popValuesMeasurement = new Measurement(-1, -1, -1);
        protected Measurement              tryCreateMeasurement = new Measurement(-1, -1, -1);
        protected Measurement              getResultMeasurement = new Measurement(-1, -1, -1);
        protected SequentialTaskSet valuesTaskSet;
        protected SequentialTaskSet dbSequentialTasks;
        /// <summary>
        /// Codes that may lack a binding without AddRequestedValuesToResult throwing
        /// ParameterBindingMissingException; compared case-insensitively by IsRelatedParameter.
        /// </summary>
        protected IList<string> relatedParameters;

        /// <summary>
        /// Code to parameter for everything already returned by PopProgressItems; Dictionary.Add
        /// throws if the same code is emitted twice.
        /// </summary>
        private readonly IDictionary<string, Tea2PlusParameter> poppedParameters =
            new Dictionary<string, Tea2PlusParameter>();

        /// <summary>
        /// Parameters held back by PopProgressItems because they carry a display condition or take
        /// part in a relation; released only once the task is done and the final result confirms
        /// them.
        /// </summary>
        private readonly List<Tea2PlusParameter> postponedResult = new List<Tea2PlusParameter>();
        protected static readonly DoubleLog log = new DoubleLog(typeof(ParameterRequestTaskBase));

        /// <summary>
        /// Private copy of the binding results that PopBindingTaskProgressItems and
        /// PopReadDataTaskProgressItems remove entries from; null until both binding tasks are
        /// complete.
        /// </summary>
        private IDictionary<string, IList<IParameterBinding>> unpoppedBindings;

        /// <summary>
        /// Private copy of the definition results; entries are removed as parameters are popped, so
        /// a code is built for popping only once.
        /// </summary>
        private IDictionary<string, IParameterMetadata> unpoppedDefinitions;

        private IDictionary<string, IParameterPresentation> unpoppedPresentations;

        private IDictionary<string, DiagnosticObjectGroupCollection> unpoppedDiagnosticObjectGroups;

        /// <summary>
        /// Every value received from readDataTask so far, merged per node, while newValues holds
        /// only what arrived since PopConcernedCodes last ran.
        /// </summary>
        private IDictionary<Tea2PlusNode, ReadNodeDataResult> unpoppedValues;
        private IDictionary<Tea2PlusNode, ReadNodeDataResult> newValues;
        /// <summary>
        /// Weight computed on the first GetProgress call; later calls assert that the set of
        /// weighted subtasks has not changed.
        /// </summary>
        private          int                                 previousProgressWeight;
        /// <summary>
        /// Cached outcome of GetResult; once set, GetResult returns it without rebuilding.
        /// </summary>
        private ParameterResults result;

        internal ParameterRequestTaskBase(IDiagnosticServices appLayer,
            ushort sa,
            IVehicle vehicle,
            FilterExpression<IParameterFilter> filter,
            IParameterDataSource parameterDataSource,
            ISecuritySource securitySource,
            ITextDataSource textDataSource,
            IDiagnosticObjectGroupDataSource diagnosticObjectGroupDataSource,
            IParameterCodesSource parameterCodeSource,
            IParameterProperties parameterProperties,
            ParameterAccessType preferredAccess,
            int priority,
            bool abortOnError,
            ParameterContext context,
            Fingerprint fingerprint,
            bool optimizeRanges,
            ICommandControl commandControl)
            : base(priority)
        {
            // One builder serves both GetResult and PopProgressItems; each of them reassigns its
            // MetaDatas, Bindings and ValueResults before building.
            this.parameterBuilder = new ParameterBuilder(abortOnError, vehicle, parameterDataSource);

            this.appLayer                    = appLayer;
            this.sa                          = sa;
            this.vehicle                     = vehicle;
            this.parameterDataSource         = parameterDataSource;
            this.securitySource              = securitySource;
            this.textDataSource              = textDataSource;
            this.diagnosticObjectGroupDataSource = diagnosticObjectGroupDataSource;
            ParameterCodeSource              = parameterCodeSource;
            this.parameterProperties         = parameterProperties;
            this.preferredAccess             = preferredAccess;
            this.abortOnError                = abortOnError;
            this.parameterContext                  = context;
            this.fingerprint                 = fingerprint;
            this.optimizeRanges                 = optimizeRanges;
            this.commandControl             = commandControl;

            // ReadRelatedValues takes precedence: in that case shallReadValues keeps its default
            // false.
            if(parameterProperties.HasFlag( ParameterProperty.ReadRelatedValues))
            {
                this.readRelatedValues = true;
            }
            else
            {
                shallReadValues = (parameterProperties.Flags & ParameterProperty.ReadValue) > 0;
            }

            this.filter      = filter;
            this.fingerprint = fingerprint;

        }

        /// <summary>
        /// We check that 'Presentation' is set and the value, related value, binding and definition flags are not
        /// </summary>
        public bool PresentationOnly => (parameterProperties.Flags & ParameterProperty.Presentation) > 0 &&
                                        (parameterProperties.Flags & (ParameterProperty.ReadValue |
                                                                      ParameterProperty.ReadRelatedValues |
                                                                      ParameterProperty.Bindings |
                                                                      ParameterProperty.Definition)) == 0;

        /// <summary>
        /// Only the setter is overridden; the monitor is extended with this task's measurements as
        /// soon as a non-null monitor is set.
        /// </summary>
        public override ITimeMonitor TimeMonitor
        {
            set
            {
                base.TimeMonitor = value;
                // InitMonitoring returns early after its first run, so setting the monitor again
                // does not reserve further points.
                if(TimeMonitor != null )
            {
                    InitMonitoring();
                }
            }
        }

        /// <summary>
        /// Is this only a request for Presentation?
        /// </summary>
        protected bool IsPresentationOnly => presentationTask!=null && readDataTask == null && bindingTask == null && definitionTask == null && diagnosticObjectGroupsTask == null;

        #region Internal structure of Task and dependencies

        /// <summary>
        /// Returns a new dictionary built from the definition results, or null while the definition
        /// task is absent or not yet complete.
        /// </summary>
        protected IDictionary<string, IParameterMetadata> GetMetadataResult()
        {
            IDictionary<string, IParameterMetadata> result = null;
            if( definitionTask.IsNotNullAndComplete())
            {
                result = definitionTask.GetResult().ToDictionary( k => k.Key, v => v.Value );
            }

            return result;
        }

        /// <summary>
        /// Starts from the first binding task's result and adds the second binding task's entries
        /// for codes it lacks, so on a duplicate code the first task's bindings win; with no first
        /// binding task the result stays null and the second task's entries are dropped.
        /// </summary>
        protected IDictionary<string, IList<IParameterBinding>> GetBindingsResult()
        {
            IDictionary<string, IList<IParameterBinding>> result = null;
            if (bindingTask != null)
            {
                result = bindingTask.GetResult();
            }

            if (secondBindingTask != null)
            {
                foreach (KeyValuePair<string, IList<IParameterBinding>> keyValuePair in secondBindingTask.GetResult())
                {
                    if (result != null && !result.ContainsKey(keyValuePair.Key))
                {
                        result.Add(keyValuePair);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The second binding task's result identifies the coupled parameters; null when there is
        /// no second binding task.
        /// </summary>
        private IDictionary<string, IList<IParameterBinding>> GetCoupledBindingsResult()
        {
            if(secondBindingTask == null )
            {
                return null;
            }

            return secondBindingTask.GetResult();
        }

        /// <summary>
        /// A separate presentation task is preferred; otherwise each definition's own Presentation
        /// is used once the definitions are complete, else null.
        /// </summary>
        private IDictionary<string, IParameterPresentation> GetPresentationsResult()
        {
            if(presentationTask != null)
            {
                return presentationTask.GetResult();
            }

            if( definitionTask.IsNotNullAndComplete())
            {
                return definitionTask.GetResult().ToDictionary( k => k.Key, v => v.Value.Presentation );
            }

            return null;
        }

        /// <summary>
        /// Same preference as presentations: the dedicated task first, then the groups carried
        /// inside complete definitions.
        /// </summary>
        private IDictionary<string, DiagnosticObjectGroupCollection> GetDiagnosticObjectGroupsResult()
        {
            if(diagnosticObjectGroupsTask != null)
            {
                return diagnosticObjectGroupsTask.GetResult();
            }

            if(definitionTask.IsNotNullAndComplete())
            {
                return definitionTask.GetResult().ToDictionary( k => k.Key, v => v.Value.DiagnosticObjectGroups );
            }

            return null;
        }

        /// <summary>
        /// Null without a security task; GetResult rejects the request before this when the
        /// security task exists but did not complete.
        /// </summary>
        protected IDictionary<string, LevelSecurityData> GetSecurityResult()
        {
            if(securityDataTask == null )
            {
                return null;
            }

            return securityDataTask.GetResult();
        }

        /// <summary>
        /// Null when no values were requested, which AddRequestedValuesToResult treats as a
        /// failure.
        /// </summary>
        private IDictionary<Tea2PlusNode, ReadNodeDataResult> GetReadNodeDataValuesResult()
        {
            if(readDataTask == null )
            {
                return null;
            }

            return readDataTask.GetResult();
        }

        /// <summary>
        /// Picks the post-processing by scope, combined case first. Example: scope All with a
        /// relation task but no second binding task gives null coupledBindings, so neither coupling
        /// check passes, the relation check needs scope ParameterRelation, and the plain result is
        /// returned without touching the context.
        /// </summary>
        private ParameterResults GetParameterResults(List<ParameterException> errors,
            List<Tea2PlusParameter> result,
            IDictionary<string, IList<IParameterBinding>> coupledBindings)
        {
            if(IsResultsForParameterRelationsAndCoupling(coupledBindings))
            {
                return GetResultsForParameterRelationsAndCoupling(coupledBindings, errors, result);
            }

            if(IsResultsForParameterCoupling(coupledBindings))
            {
                return GetResultsForParameterCoupling(coupledBindings, errors, result);
            }

            if(IsResultsForParameterRelation())
            {
                return GetResultsForParameterRelations(errors, result);
            }

            return new ParameterResults(result, errors);
        }

        private bool IsResultsForParameterRelation()
        {
            // Relation handling needs both the relation task and a context whose scope is exactly
            // ParameterRelation; scope All is handled by the combined case.
            return this.parameterRelationDataTask                      != null && this.parameterContext !=                             null &&
                   this.parameterContext.Scope ==    ParameterContextScope.ParameterRelation;
        }

        private bool IsResultsForParameterCoupling(IDictionary<string, IList<IParameterBinding>> coupledBindings)
        {
            // Coupling handling needs coupled bindings, that is a second binding task, and a
            // context whose scope is exactly ParameterCoupling.
            return coupledBindings                                          != null && this.parameterContext !=                                  null &&
                   this.parameterContext.Scope ==    ParameterContextScope.ParameterCoupling;
        }

        private bool IsResultsForParameterRelationsAndCoupling(IDictionary<string, IList<IParameterBinding>> coupledBindings)
        {
            // Scope All is post-processed only when both the relation task and the coupled
            // bindings exist.
            return this.parameterRelationDataTask                                  != null && this.parameterContext != null && this.parameterContext.Scope == ParameterContextScope.All && coupledBindings != null; 
        }

        /// <summary>
        /// Splits the built parameters into coupled ones (codes keyed in coupledBindings) and the
        /// rest. Only the rest is returned; the coupled ones reach the caller only as related
        /// parameters of the context. Parameters coupled to a failed parameter are left out of the
        /// requested set and hidden, and display conditions are then evaluated on the context.
        /// </summary>
        private ParameterResults GetResultsForParameterCoupling(IDictionary<string, IList<IParameterBinding>> coupledBindings,
            List<ParameterException> errors, List<Tea2PlusParameter> result)
        {
            ParameterContext context = this.parameterContext;
            // First the requested codes coupled to a code that produced an error, then the
            // parameters coupled to those; both lists drive the exclusions below.
            List<string> parametersCoupledToTheErrorParameters = result.FindCoupledTo(errors.Select(e => e.ParameterId.Code).ToList());
            List<string> coupledParameters = result.FindCoupledParameters( parametersCoupledToTheErrorParameters );
            ParameterResults parameterResults;
            if(coupledBindings.Keys.Count > 0)
            {
                List<Tea2PlusParameter> r = new List<Tea2PlusParameter>();
                List<Tea2PlusParameter> c = new List<Tea2PlusParameter>();
                foreach(Tea2PlusParameter parameter in result)
                {
                    if(coupledBindings.Keys.Contains(parameter.Id.Code))
                    {
                        c.Add(parameter);
                    }
                    else
                    {
                        r.Add(parameter);
                    }
                }

                // Requested parameters coupled to a failed parameter are not registered in the
                // context, but they remain in the returned list.
                context.AddRequestedParameters(r.
                    Where(p => !parametersCoupledToTheErrorParameters.Contains(p.Id.Code)).Cast<IParameter>());
                context.AddRelatedParameters(c.Where(p=> !coupledParameters.Contains(p.Id.Code)).Cast<IParameter>());
                foreach (Tea2PlusParameter p in r)
                {
                    if (parametersCoupledToTheErrorParameters.Contains(p.Id.Code))
                    {
                        // Hidden rather than removed, so the caller still receives the parameter
                        // but should not display it.
                        p.GUIVisible = false;
                    }
                }

                parameterResults = new ParameterResults(r, errors);
            }
            else
            {
                // Without coupled bindings every parameter counts as requested, except those
                // coupled to a failed parameter.
                IEnumerable<IParameter> sourceParameters = result.
                    Where(p => !parametersCoupledToTheErrorParameters.Contains(p.Id.Code)).Cast<IParameter>();
            context.AddRequestedParameters(sourceParameters);
                parameterResults = new ParameterResults(result, errors);
            }

            parameterResults.ParameterContext = context;
            // Display conditions can only be evaluated after the context has been filled above;
            // each failure comes back as an exception whose parameter is then removed and reported
            // as an error.
            List<ParameterException> exceptions = parameterResults.ParameterContext.ApplyDisplayConditions();
            if(exceptions.Count != 0)
            {
                List<string> filteredParameters = exceptions.Select(e => e.ParameterId.Code).ToList();
                parameterResults.ParameterContext.RemoveParametersWithDisplayConditionsErrors(result, filteredParameters);
                parameterResults.AddErrorRange(exceptions);
            }

            return parameterResults;
        }

        /// <summary>
        /// Splits the parameters by the relation task's related codes. Sources are requested and
        /// returned; related parameters go to the context only. Sources related to a failed
        /// parameter are dropped from the requested set. Unlike coupling, related parameters are
        /// added without filtering, and no display conditions are applied.
        /// </summary>
        private ParameterResults GetResultsForParameterRelations(List<ParameterException> errors,
            List<Tea2PlusParameter> result)
        {
            ParameterContext context = this.parameterContext;
            IRelationsResult relationsResult = parameterRelationDataTask.GetResult();
            List<string> relationErrorsDetected = errors.Select(e => e.ParameterId.Code).ToList();
            // Codes that stand in a relation with a parameter that produced an error.
            List<string> parametersRelationToTheErrorParameters = relationsResult.Relations.FindRelatedTo( relationErrorsDetected );
            ParameterResults parameterResults;

            if(relationsResult.RelatedParameterCodes.Count > 0)
            {
                List<Tea2PlusParameter> sources = new List<Tea2PlusParameter>();
                List<Tea2PlusParameter> relatedParameters = new List<Tea2PlusParameter>();
                foreach(Tea2PlusParameter parameter in result)
                {
                    if(relationsResult.RelatedParameterCodes.Contains(parameter.Id.Code))
                    {
                        relatedParameters.Add(parameter);
                    }
                    else
                    {
                        sources.Add(parameter);
                    }
                }

                context.AddRequestedParameters(sources.
                    Where(p=> !parametersRelationToTheErrorParameters.Contains(p.Id.Code)).Cast<IParameter>());
            // All related parameters are registered, including any related to a failed parameter.
            context.AddRelatedParameters(relatedParameters.Cast<IParameter>());
                parameterResults = new ParameterResults(sources, errors);
            }
            else
            {
                IEnumerable<IParameter> sourceParameters = result.Where(p => !parametersRelationToTheErrorParameters.Contains( p.Id.Code )).Cast<IParameter>();

                context.AddRequestedParameters(sourceParameters);
                parameterResults = new ParameterResults(result, errors);
            }

            // Relations are added only after the requested and related sets are complete, because
            // RemoveRelationsNotInContext checks membership in them.
            if(relationsResult.Relations.Count > 0)
            {
                context.AddRelations(RemoveRelationsNotInContext(relationsResult.Relations, context));
            }

            parameterResults.ParameterContext = context;
            return parameterResults;
        }

        /// <summary>
        /// Keeps a relation only when both its Less and Greater codes are requested or related in
        /// the context. Example: a relation with Less "A" and Greater "B" is dropped when "B" was
        /// excluded because of an error. The comparison is case-sensitive.
        /// </summary>
        private static IEnumerable<Relation> RemoveRelationsNotInContext(IEnumerable<Relation> relations,
            ParameterContext context)
        {
            return new RelationCollection(relations.Where(relation =>
                LessValueIsPresent(relation, context) && GreaterValueIsPresent(relation, context)).ToList());
        }

        /// <summary>
        /// True when the relation's Greater code is among the context's requested or related
        /// parameters.
        /// </summary>
        private static bool GreaterValueIsPresent(Relation relation, ParameterContext context)
        {
            return context.RequestedParameters.Any(p => string.Equals(p.Id.Code, relation.Greater)) ||
                   context.RelatedParameters.Any(p => string.Equals(p.Id.Code, relation.Greater));
        }

        /// <summary>
        /// True when the relation's Less code is among the context's requested or related
        /// parameters.
        /// </summary>
        private static bool LessValueIsPresent(Relation relation, ParameterContext context)
        {
            return context.RequestedParameters.Any(p => string.Equals(p.Id.Code, relation.Less)) ||
                   context.RelatedParameters.Any(p => string.Equals(p.Id.Code, relation.Less));
        }

        /// <summary>
        /// Combines both handlings: a parameter is related when the relation result names it or
        /// when it is keyed in the coupled bindings. Sources are excluded from the requested set
        /// when they relate or couple to a failed parameter. Afterwards the relations are filtered
        /// by membership and the display conditions are applied. Note that relationErrorsDetected
        /// here holds the codes related to the failed ones, not the failed codes themselves.
        /// </summary>
        private ParameterResults GetResultsForParameterRelationsAndCoupling(IDictionary<string, IList<IParameterBinding>> coupledBindings,
            List<ParameterException> errors, List<Tea2PlusParameter> result)
        {
            ParameterContext context = this.parameterContext;
            IRelationsResult relationsResult = parameterRelationDataTask.GetResult();
            List<string> relationErrorsDetected = relationsResult.Relations.FindRelatedTo( errors.Select(e => e.ParameterId.Code).ToList() );
            List<string> parametersCoupledToTheErrorParameters = result.FindCoupledTo(errors.Select(e => e.ParameterId.Code).ToList());
            List<string> coupledParameters = result.FindCoupledParameters(parametersCoupledToTheErrorParameters);
            ParameterResults parameterResults;

            // When neither relations nor coupling yield related codes, every parameter is a source
            // and no split is needed.
            if(relationsResult.RelatedParameterCodes.Count > 0 || coupledBindings.Keys.Count > 0)
            {
                List<Tea2PlusParameter> sources = new List<Tea2PlusParameter>();
                List<Tea2PlusParameter> relatedParameters = new List<Tea2PlusParameter>();
                foreach(Tea2PlusParameter parameter in result)
                {
                    if(relationsResult.RelatedParameterCodes.Contains(parameter.Id.Code) || 
                       coupledBindings.Keys.Contains(parameter.Id.Code))
                    {
                        relatedParameters.Add(parameter);
                    }
                    else
                    {
                        sources.Add(parameter);
                    }
                }

                // Before it filters the related set, the list of coupled parameters is pruned
                // against the relation result by RemoveRelatedParameters.
                coupledParameters.RemoveRelatedParameters(relationsResult);

                IEnumerable<IParameter> sourceParameters = sources.Where(p => !relationErrorsDetected.Contains(p.Id.Code) 
                && !parametersCoupledToTheErrorParameters.Contains(p.Id.Code)).Cast<IParameter>();
                context.AddRequestedParameters(sourceParameters);
                context.AddRelatedParameters(relatedParameters.Where(p => !coupledParameters.Contains(p.Id.Code)).Cast<IParameter>());
                foreach (Tea2PlusParameter parameter in sources)
                {
                    if(parametersCoupledToTheErrorParameters.Contains(parameter.Id.Code))
                    {
                        // Sources coupled to a failed parameter stay in the returned list but are
                        // marked invisible.
                        parameter.GUIVisible = false;
                    }
                }

                parameterResults = new ParameterResults(sources, errors);
            }
            else
            {
                IEnumerable<IParameter> sourceParameters = result.Where(p => !relationErrorsDetected.Contains( p.Id.Code ) 
                && !parametersCoupledToTheErrorParameters.Contains(p.Id.Code)).Cast<IParameter>();
                context.AddRequestedParameters(sourceParameters);
                parameterResults = new ParameterResults(result, errors);
            }

            if(relationsResult.Relations.Count > 0)
            {
                context.AddRelations(RemoveRelationsNotInContext(relationsResult.Relations, context));
            }

            parameterResults.ParameterContext = context;
            // Evaluated after the relations are added; the removal call also receives the relation
            // result and the related-to-error codes.
            List<ParameterException> exceptions = parameterResults.ParameterContext.ApplyDisplayConditions();
            if(exceptions.Count != 0)
            {
                List<string> filteredParameters = exceptions.Select(e => e.ParameterId.Code).ToList();
                parameterResults.ParameterContext.RemoveParametersWithDisplayConditionsErrors(result, filteredParameters,
                    relationsResult, relationErrorsDetected);
                parameterResults.AddErrorRange(exceptions);
            }

            return parameterResults;
        }

        /// <summary>
        /// Builds the final result once and caches it. Null is returned, and nothing is cached,
        /// while the task is not complete under abortOnError, or while the security task has not
        /// completed without an exception, so a later call can try again. The most complete kind of
        /// data that was requested decides how parameters are built: values over bindings over
        /// definitions. Object groups and presentations are then added, and the context
        /// post-processing runs last.
        /// </summary>
        public ParameterResults GetResult()
        {
            if(result != null)
            {
                return result;
            }

            // The time from here to the finally block is recorded as getResultMeasurement, even when the
            // method returns early or throws.
            Clock(getResultMeasurement.Start);

            try
            {
            // With abortOnError, any failure is raised immediately, and an unfinished task yields
            // null rather than a partial result.
            if(abortOnError)
            {
                if(State == TaskState.Failed)
                {
                    Exception firstException = GetFirstException();
                    AssertNotNull(firstException);
                    throw firstException;
                }

                if(State != TaskState.Completed)
                {
                    return null;
                }
            }

                // Without security data, the access levels are unknown, so no result is built; a
                // recorded failure is raised, otherwise null.
                if(securityDataTask != null && securityDataTask.State != TaskState.Completed)
                {
                    Exception exception = GetFirstException();
                    if (exception != null)
                    {
                    throw exception;
                }

                    return null;
                }

                List<Tea2PlusParameter> result = new List<Tea2PlusParameter>();
                List<ParameterException> errors = new List<ParameterException>();
                IDictionary<string, IParameterMetadata> metadatas = GetMetadataResult();
                IDictionary<string, DiagnosticObjectGroupCollection> diagnosticObjectGroups = GetDiagnosticObjectGroupsResult();
                IDictionary<string, IList<IParameterBinding>> bindings = GetBindingsResult();
                IDictionary<string, IList<IParameterBinding>> coupledBindings = GetCoupledBindingsResult();
                IDictionary<string, IParameterPresentation> presentations = GetPresentationsResult();
                IDictionary<Tea2PlusNode, ReadNodeDataResult> values = GetReadNodeDataValuesResult();

                // The builder must get all three inputs before any Add…ToResult call, because each
                // of them builds parameters through it.
                parameterBuilder.MetaDatas = metadatas;
                parameterBuilder.Bindings = bindings;
                parameterBuilder.ValueResults = values;

                // Only one branch runs: a read-data task implies that bindings and definitions are
                // also needed, and a binding task implies that definitions are.
                if (readDataTask != null)
                {
                    AddRequestedValuesToResult(metadatas, bindings, values, errors, result);
                }
                else if (bindingTask != null)
                {
                    AddBindingsRequestedToResult(metadatas, bindings, result);
                }
                else if (definitionTask != null)
                {
                    AddDefinitionsRequestedToResult(metadatas, result);
                }

                if (diagnosticObjectGroupsTask != null && diagnosticObjectGroups != null)
                {
                    AddDogRequestedToResult(result, diagnosticObjectGroups);
                }

                if (presentations != null)
                {
                    AddPresentationsRequestToResult(result, presentations);
                }

                // Cached only here, after all steps succeeded; a throw above leaves the cache
                // empty, so the next call builds again.
                this.result = GetParameterResults(errors, result, coupledBindings);

            return this.result;
            }
        finally
        {
                Clock(getResultMeasurement.End);
                Add(getResultMeasurement);
        }
        }

        /// <summary>
        /// A request for presentations only creates new parameters from them; otherwise the
        /// presentations are merged into the parameters already built.
        /// </summary>
        private void AddPresentationsRequestToResult(List<Tea2PlusParameter> result,
            IDictionary<string, IParameterPresentation> presentations)
        {
            if(IsPresentationOnly)
            {
                result.AddPresentationOnlyParameters(presentations);
            }
            else
            {
                result.FillParametersWithPresentations(presentations);
            }
        }

        private static void AddDogRequestedToResult(List<Tea2PlusParameter> result,
            IDictionary<string, DiagnosticObjectGroupCollection> diagnosticObjectGroups)
        {
            result.AddDiagnosticObjectGroupsOnlyParameters(diagnosticObjectGroups);
        }

        /// <summary>
        /// Null metadata means the definition task did not complete, so its first failure is
        /// raised; otherwise one definition-only parameter is built per code.
        /// </summary>
        private void AddDefinitionsRequestedToResult(IEnumerable<KeyValuePair<string, IParameterMetadata>> metadata, List<Tea2PlusParameter> result)
        {
            if(metadata == null)
            {
                throw GetFirstException();
            }

            foreach(KeyValuePair<string, IParameterMetadata> kvp in metadata)
            {
                result.Add(parameterBuilder.GetParameterWithOnlyDefinition(kvp.Key, areTextsTranslated));
            }
        }

        /// <summary>
        /// Every defined code must have a binding; the first code without one aborts the whole
        /// result with a logged ParameterBindingMissingException listing the nodes' MSW part
        /// numbers.
        /// </summary>
        private void AddBindingsRequestedToResult(IEnumerable<KeyValuePair<string, IParameterMetadata>> metadata,
            IDictionary<string, IList<IParameterBinding>> bindings, List<Tea2PlusParameter> result)
        {
            if(bindings == null || metadata == null)
            {
                throw GetFirstException();
            }

            foreach(KeyValuePair<string, IParameterMetadata> kvp in metadata)
            {
                if(bindings.ContainsKey(kvp.Key))
                {
                    // Bindings-only requests build the parameter without decoding a value.
                    result.Add(parameterBuilder.GetParameter(kvp.Key, false));
                }
                else
                {
                    ParameterBindingMissingException exception =
                        new ParameterBindingMissingException(vehicle.Nodes.Select(n => n.MswPartnumber),
                            kvp.Key);
                    throw log.Both.Error(exception);
                }
            }
        }

        /// <summary>
        /// True when no node returned any DID or memory-range data, and also for an empty
        /// dictionary.
        /// </summary>
        private bool AllResultsAreEmpty(IDictionary<Tea2PlusNode, ReadNodeDataResult> valueResults)
        {
            foreach(ReadNodeDataResult readNodeDataResult in valueResults.Values)
            {
                if(readNodeDataResult.DataIdentifierResult != null || readNodeDataResult.MemoryRangeResult != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one parameter per definition that has a binding, reading its value when all
        /// values or this related code were requested. Builder errors and ParameterExceptions are
        /// collected, unless abortOnError makes them fatal. A definition without a binding throws,
        /// except for related parameters.
        /// </summary>
        private void AddRequestedValuesToResult(IEnumerable<KeyValuePair<string, IParameterMetadata>> metadata,
            IDictionary<string, IList<IParameterBinding>> bindings, IDictionary<Tea2PlusNode, ReadNodeDataResult> values,
            List<ParameterException> errors, List<Tea2PlusParameter> result)
        {
            // The && parts bind tighter than ||: the request fails when an input is missing, or
            // when values were requested, bindings exist and not a single node returned data.
            if(metadata == null || bindings == null || values == null || shallReadValues &&
               bindings.Count > 0    && AllResultsAreEmpty(values))
            {
                throw GetFirstException();
            }

            foreach(KeyValuePair<string, IParameterMetadata> kvp in metadata)
            {
                if(bindings.ContainsKey(kvp.Key))
                {
                    try
                    {
                        // Parsed as shallReadValues || (readRelatedValues && code listed), the
                        // same rule InitiateReadingOfValues uses to decide what gets read.
                        bool readVal = shallReadValues || readRelatedValues &&  parameterToRetrieveValuesFor.Contains(kvp.Key);
                        Tea2PlusParameter p = parameterBuilder.GetParameter(kvp.Key, readVal);

                        // The builder exposes errors from the call just made; they are copied so
                        // they survive the next GetParameter call.
                        List<ParameterException> bindingErrors = parameterBuilder.Errors;
                        if(bindingErrors != null && bindingErrors.Count > 0)
                        {
                            errors.AddRange(bindingErrors);
                        }

                        if(p != null)
                        {
                            result.Add(p);
                        }
                    }
                    catch(ParameterException e)
                    {
                        if(abortOnError)
                        {
                            throw e;
                        }

                        errors.Add(e);
                    }
                }
                else
                {
                    // Related parameters may legitimately lack a binding and are skipped silently.
                    if (!IsRelatedParameter(kvp.Key))
                    {
                    ParameterBindingMissingException exception =
                        new ParameterBindingMissingException(vehicle.Nodes.Select(n => n.MswPartnumber), kvp.Key);
                    throw log.Both.Error(exception);
                }
            }
            }

            // Collected errors become fatal under abortOnError even if they came from the builder
            // instead of an exception.
            if(abortOnError && errors.Count > 0)
            {
                throw errors.First();
            }
        }
        #endregion

        /// <summary>
        /// Gets the filter of this request
        /// </summary>
        /// <returns>the filter expression</returns>
        protected IFilterExpression<IParameterFilter> GetFilter()
        {
            return this.filter;
        }

        #region specific functions for memory area and dids

        /// <summary>
        /// Case-insensitive match against the related codes; false when no related codes were set.
        /// </summary>
        private bool IsRelatedParameter(string code)
        {
            return relatedParameters != null &&
                relatedParameters.Any(p => string.Equals(p.ToLower(), code.ToLower()));
        }
        #endregion

        #region Measurement
        /// <summary>
        /// Reserves eight new time points and four measurements after those already on the monitor.
        /// Example: with 10 points and 3 measurements, popItemsMeasurement gets points 10 and 11 and
        /// measurement index 3, and getResultMeasurement gets points 16 and 17 and index 6; Extend(8, 4)
        /// then grows the monitor to fit.
        /// </summary>
        private void InitMonitoring()
        {
            if(this.popItemsMeasurement.Start >= 0)
            {
                return;
            }

            int firstPoint = TimeMonitor.NoOfPoints;
            int addedPoints = 0;

            int firstMeasurement = TimeMonitor.NoOfMeasurements;
            int addedMeasurements = 0;

            this.popItemsMeasurement.Start = firstPoint + addedPoints++;
            this.popItemsMeasurement.End = firstPoint + addedPoints++;
            this.popItemsMeasurement.Duration = firstMeasurement + addedMeasurements++;

            this.popValuesMeasurement.Start = firstPoint + addedPoints++;
            this.popValuesMeasurement.End = firstPoint + addedPoints++;
            this.popValuesMeasurement.Duration = firstMeasurement + addedMeasurements++;

            this.tryCreateMeasurement.Start = firstPoint + addedPoints++;
            this.tryCreateMeasurement.End = firstPoint + addedPoints++;
            this.tryCreateMeasurement.Duration = firstMeasurement + addedMeasurements++;

            this.getResultMeasurement.Start = firstPoint + addedPoints++;
            this.getResultMeasurement.End = firstPoint + addedPoints++;
            this.getResultMeasurement.Duration = firstMeasurement + addedMeasurements++;

            TimeMonitor.Extend(addedPoints, addedMeasurements);

            TimeMonitor.SetName(this.popItemsMeasurement.Duration, PopItemsMeasurementName, this.popItemsMeasurement.Start, this.popItemsMeasurement.End);
            TimeMonitor.SetName(this.popValuesMeasurement.Duration, PopValuesMeasurementName, this.popValuesMeasurement.Start, this.popValuesMeasurement.End);
            TimeMonitor.SetName(this.tryCreateMeasurement.Duration, TryCreateMeasurementName, this.tryCreateMeasurement.Start, this.tryCreateMeasurement.End);
            TimeMonitor.SetName(this.getResultMeasurement.Duration, GetResultMeasurementName, this.getResultMeasurement.Start, this.getResultMeasurement.End);
        }
        #endregion

        #region request for values

        /// <summary>
        /// Bindings are needed whenever any value is read, because reading requires the binding's
        /// address or DID, and also when bindings were requested explicitly.
        /// </summary>
        protected bool ShallReadBindings()
        {
            return shallReadValues || readRelatedValues || (parameterProperties.Flags & ParameterProperty.Bindings) > 0;
        }

        /// <summary>
        /// Coupled parameters matter for the ParameterCoupling and All scopes.
        /// </summary>
        protected bool NeedToHandleCoupledParameter()
        {
            return parameterContext != null && (parameterContext.Scope == ParameterContextScope.ParameterCoupling 
                || parameterContext.Scope == ParameterContextScope.All);
        }
        /// <summary>
        /// Relations matter for the ParameterRelation and All scopes.
        /// </summary>
        protected bool NeedtoHandleParameterRelation()
        {
            return parameterContext != null && (parameterContext.Scope == ParameterContextScope.ParameterRelation
                || parameterContext.Scope == ParameterContextScope.All);
        }

        /// <summary>
        /// Queues the reads on readDataTask from the completed binding results, under Lock. Both
        /// readDataTask and the binding results must exist by then. Security data is attached first
        /// so that each read carries its access level. Only bindings of codes whose values are
        /// wanted, by the same rule as AddRequestedValuesToResult, are queued.
        /// </summary>
        protected void InitiateReadingOfValues()
        {
            lock(Lock)
            {
                IDictionary<string, IList<IParameterBinding>> bindings = GetBindingsResult();
                this.readDataTask.SecurityData = GetSecurityResult();
                foreach(KeyValuePair<string, IList<IParameterBinding>> binding in  bindings)
                {
                    if(shallReadValues || readRelatedValues && parameterToRetrieveValuesFor.Contains( binding.Key ))
                    {
                        foreach(IParameterBinding parameterBinding in binding.Value)
                        {
                            // Address bindings become memory-range reads; every other access type
                            // is treated as a DID read of the declared size.
                            if(parameterBinding.CurrentReadAccessType == ParameterAccessType.Address)
                            {
                                IAddressParameterBinding addressBinding = parameterBinding.GetAddressBinding();
                                Tea2PlusMemoryRange memoryRange = Tea2PlusMemoryRange.GetTea2PlusMemoryRange(addressBinding.MemoryRange);
                                this.readDataTask.AddRange(parameterBinding.Msw, memoryRange, addressBinding.AccessLevel);
                            }
                            else
                            {
                                IDIDParameterBinding didParameterBinding = parameterBinding.GetDIDBinding();
                                this.readDataTask.AddDataIdentifier(parameterBinding.Msw, didParameterBinding.DataIdentifier, (int)didParameterBinding.DidDataSize, didParameterBinding.ReadAccessLevel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Value work joins the shared parallel set, so it runs alongside other parallel members
        /// instead of in this task's sequence.
        /// </summary>
        protected void AddSequentialValueTask(SequentialTaskSet task)
        {
            EnsureParallelTask();
            parallelTaskSet.Add(task);
        }

        /// <summary>
        /// Wraps the task in Background before queuing it with the database tasks.
        /// </summary>
        protected void AddSequentialDbTaskInBackground(ITask task)
        {
            AddSequentialDbTask(new Background<ITask>(task));
        }

        /// <summary>
        /// When values are read, database tasks run in one sequential set beside the value reading
        /// in the parallel set; otherwise they are appended straight to this task's own sequence.
        /// </summary>
        protected void AddSequentialDbTask(ITask task)
        {
            if(shallReadValues)
            {
                EnsureDbSequentialTask();
                dbSequentialTasks.Add(task);
            }
            else
            {
                Add(task);
            }
        }

        /// <summary>
        /// Created once and placed inside the parallel set, so database tasks stay ordered among
        /// themselves while overlapping the value reads.
        /// </summary>
        private void EnsureDbSequentialTask()
        {
            if(dbSequentialTasks == null)
            {
                EnsureParallelTask();

                dbSequentialTasks = new SequentialTaskSet(Priority);
                parallelTaskSet.Add(dbSequentialTasks);
            }
        }

        /// <summary>
        /// Created and added to this sequence once, at the position of the first call; later value
        /// and database tasks join it there.
        /// </summary>
        private void EnsureParallelTask()
        {
            if(parallelTaskSet == null)
            {
                parallelTaskSet = new ParallelTaskSet(Priority);
                Add(parallelTaskSet);
            }
        }
        #endregion

        #region Text translations
        /// <summary>
        /// Collects the texts of the presentation, diagnostic object group and definition results for translation
        /// </summary>
        protected void GetTextsFromTasks()
        {
            // The caption and description of each presentation are queued; each GetResult is
            // called directly, without a completion check.
            if(presentationTask != null)
            {
                IDictionary<string, IParameterPresentation> presentationResults = presentationTask.GetResult();
                this.AddToTranslationTexts(presentationResults);
            }
            if(diagnosticObjectGroupsTask != null)
            {
                IDictionary<string, DiagnosticObjectGroupCollection> presentationResults = diagnosticObjectGroupsTask.GetResult();
                this.AddToTranslationTexts(presentationResults);
            }

            // Definition texts are added last; their embedded object group captions count only
            // when no separate group task supplied them, so captions are not queued twice.
            if(definitionTask != null)
            {
                IDictionary<string, IParameterMetadata> definitionResults = definitionTask.GetResult();
                AddToTranslationTexts(definitionResults);
            }
        }

        /// <summary>
        /// Adds every text of each definition and, when no dedicated group task exists, the
        /// captions of the groups carried in the definition.
        /// </summary>
        private void AddToTranslationTexts(IEnumerable<KeyValuePair<string            , IParameterMetadata>> metadatas)
        {
            foreach(KeyValuePair<string, IParameterMetadata> done in metadatas)
            {
                foreach(ITextPropertyValue text in done.Value.Definition.Texts)
                {
                    AddToTranslationTexts(text);
                }

                if (diagnosticObjectGroupsTask == null && done.Value.DiagnosticObjectGroups != null)
                {
                    foreach (DiagnosticObjectGroup diagnosticObjectGroup in done.Value.DiagnosticObjectGroups)
                {
                        AddToTranslationTexts(diagnosticObjectGroup.caption);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the caption of every diagnostic object group of every code.
        /// </summary>
        private void AddToTranslationTexts(IEnumerable<KeyValuePair<string, DiagnosticObjectGroupCollection>> diagnosticObjectGroupCollection)
        {
            foreach(KeyValuePair<string, DiagnosticObjectGroupCollection> done in diagnosticObjectGroupCollection)
            {
                foreach(DiagnosticObjectGroup diagnosticObjectGroup in done.Value)
                {
                    AddToTranslationTexts(diagnosticObjectGroup.caption);
                }
            }
        }

        /// <summary>
        /// Adds the caption and the description of every presentation.
        /// </summary>
        private void AddToTranslationTexts(IEnumerable<KeyValuePair<string, IParameterPresentation>> parameterPresentations)
        {
            foreach (KeyValuePair<string, IParameterPresentation> done in parameterPresentations)
            {
                AddToTranslationTexts(done.Value.Caption);
                AddToTranslationTexts(done.Value.Description);
            }
        }

        /// <summary>
        /// No duplicate check: the same text object can be queued more than once if reached through
        /// several paths.
        /// </summary>
        private void AddToTranslationTexts(ITextPropertyValue caption)
        {
            this.textsForTranslation.Add(caption);
        }
        #endregion

        #region PopProgressItems and GetProgress
        /// <summary>
        /// Returns the parameters that became available since the last call, or null. Nothing is
        /// emitted while the inputs are incomplete or a translation task is still running, so
        /// untranslated texts are not handed out. Built codes are removed from the unpopped copies
        /// so they are not built again. Parameters whose final form depends on the whole result are
        /// postponed and released only when the task is done. The whole body runs under Lock and is
        /// timed as popItemsMeasurement.
        /// </summary>
        public override object PopProgressItems()
        {
            Clock(popItemsMeasurement.Start);

            try
            {
            // When the command control asks to skip reporting, nothing is built and nothing is
            // marked as popped, so the items stay available.
            if(commandControl != null && commandControl.SkipReportingProgressItems)
            {
                return null;
            }

            lock(Lock)
            {
                if(resultParameters == null)
                {
                    resultParameters = new List<Tea2PlusParameter>();
                }

                List<string> poppedCodes = new List<string>();
                List<Tea2PlusParameter> result = new List<Tea2PlusParameter>();
                IDictionary<string, IParameterMetadata> definitions = this.GetUnpoppedDefinitions();
                IDictionary<string, IList<IParameterBinding>> bindings = this.GetUnpoppedBindings();
                IDictionary<string, IParameterPresentation> presentations = this.GetUnpoppedPresentations();
                IDictionary<string, DiagnosticObjectGroupCollection> diagnosticObjectGroups = this.GetUnpoppedDiagnosticObjectGroups();
                // Called before the completeness checks, so received values are merged into
                // newValues even on calls that return null, and are matched to codes once the
                // bindings arrive.
                IDictionary<Tea2PlusNode, ReadNodeDataResult> values = this.GetUnpoppedValues();

                this.parameterBuilder.MetaDatas = definitions;
                this.parameterBuilder.Bindings = bindings;
                this.parameterBuilder.ValueResults = values;
                // Same precedence as GetResult: the value path, then the bindings path, then the
                // definitions path.
                if(readDataTask != null)
                {
                    if(definitions == null
                        || bindings == null
                        || values == null
                        || translationTask.IsNotNullAndNotComplete())
                    {
                    return null;
                }

                    this.PopReadDataTaskProgressItems(definitions, bindings, values, result, poppedCodes);
                }
                else if(bindingTask != null)
                {
                    if(bindings == null || definitions  == null || translationTask.IsNotNullAndNotComplete())
                    {
                        return null;
                    }

                    PopBindingTaskProgressItems(definitions, bindings, result,
                        poppedCodes);
                }
                else if(definitionTask != null)
                {
                    if(definitions == null || translationTask.IsNotNullAndNotComplete())
                    {
                    return null;
                }

                    PopDefinitionTaskProgressItems(definitions, result, poppedCodes);
                }

                if(diagnosticObjectGroupsTask != null && diagnosticObjectGroups != null)
                {
                    result.AddDiagnosticObjectGroupsOnlyParameters(diagnosticObjectGroups);
                    // Cleared after use so that the next pop does not add the same groups again.
                    diagnosticObjectGroups.Clear();
                }

                if(presentations != null)
                {
                    if(IsPresentationOnly)
                    {
                        result.AddPresentationOnlyParameters(presentations);
                        // Presentation-only parameters are created once and their source cleared;
                        // when merging into other parameters the presentations are kept for
                        // parameters built by later pops.
                        presentations.Clear();
                    }
                    else
                    {
                        result.FillParametersWithPresentations(presentations);
                    }
                }

                // Recorded before the filters below, so resultParameters also holds the related,
                // coupled and postponed parameters.
                resultParameters.AddRange(result);
                List<string> filteredParameters = new List<string>();
                if(parameterRelationDataTask != null)
                {
                    IRelationsResult relationsResult = parameterRelationDataTask.GetResult();
                    // Both ends of every relation are collected; in relation scopes these
                    // parameters are postponed below.
                    filteredParameters.AddRange(relationsResult.Relations.Select(r => r.Greater));
                    filteredParameters.AddRange(relationsResult.Relations.Select(r => r.Less));
                    // Related parameters are never emitted here; the final result passes them on
                    // only through its ParameterContext.
                    result = result.Where( parameter => !relationsResult.RelatedParameterCodes.Contains(parameter.Id.Code) ).ToList();
                }

                if(secondBindingTask.IsNotNullAndComplete())
                {
                    // Coupled parameters are likewise withheld once the second binding task has
                    // completed.
                    result = result.Where( parameter => !secondBindingTask.GetResult().Keys.Contains(parameter.Id.Code) ).ToList();
                }

                if(parameterContext != null)
                {
                    if(parameterContext.Scope == ParameterContextScope.All || 
                        parameterContext.Scope == ParameterContextScope.ParameterCoupling)
                    {
                        // Iterates over a copy because the loop removes items from result.
                        foreach (Tea2PlusParameter parameter in result.ToList())
                        {
                            if ( !string.IsNullOrEmpty(parameter.DisplayCondition) )
                            {
                                postponedResult.Add(parameter);
                                result.Remove(parameter);
                            }
                        }
                    }

                    if(parameterContext.Scope == ParameterContextScope.All || 
                        parameterContext.Scope == ParameterContextScope.ParameterRelation)
                    {
                        foreach (Tea2PlusParameter parameter in result.ToList())
                        {
                            if(filteredParameters.Contains(parameter.Id.Code))
                            {
                                postponedResult.Add(parameter);
                                result.Remove(parameter);
                            }
                        }
                    }
                }

                // The postponed parameters are kept until the whole task is done, because only
                // then can GetResult decide relations, coupling and display conditions.
                if(this.IsDone() && postponedResult.Any())
                {

                    ParameterResults parameterResults = null;
                    try
                    {
                        // Failures are ignored here; GetResult caches only on success, so a later
                        // GetResult call raises the same failure to its caller.
                        parameterResults = GetResult();
                    }
                    catch
                    {
                    }

                    if(parameterResults != null)
                    {
            foreach (Tea2PlusParameter parameter in parameterResults)
            {
                            // Only postponed parameters that survived the final post-processing,
                            // matched by Id, are emitted; the rest are discarded when the list is
                            // cleared.
                            Tea2PlusParameter postponedParameter = postponedResult.FirstOrDefault( p => p.Id.Equals( parameter.Id ) );
                            if(postponedParameter != null)
                {
                                result.Add(postponedParameter);
                }
            }
                    }

                    postponedResult.Clear();
                }

                foreach(Tea2PlusParameter parameter in result)
                {
                    // A code already popped by an earlier call would make Add throw, so each code
                    // must leave the unpopped copies when it is emitted.
                    poppedParameters.Add(parameter.Id.Code, parameter);
                }

                return result.Count > 0 ? result : null;
                }
            }
            finally
            {
                Clock(this.popItemsMeasurement.End);
                Add(this.popItemsMeasurement);
            }
        }

        /// <summary>
        /// Computes a weighted percentage in which each present subtask adds its weight times 100
        /// when done, the read task adds its own percentage times its weight, and the object group
        /// share always counts as done. Example: presentation, binding and read tasks, no database
        /// set: weight 5 + 4 + 80 + 1 = 90; with the first two done and reading at 50 % the result
        /// is (100 + 500 + 400 + 4000) / 90 = 55 in integer division.
        /// </summary>
        public override Progress GetProgress()
        {
            if(State == TaskState.Completed)
            {
                return new Progress(100);
            }

            int presentationTaskPercentage = presentationTask == null ? 0 : PresentationTaskPercentage;
            int bindingTaskPercentage = bindingTask == null ? 0 : BindingTaskPercentage;
            int dbSequentialPercentage = dbSequentialTasks == null ? 0 : DbSequentialPercentage;
            int readvaluesPercentage = readDataTask == null ? 0 : ReadValuesPercentage;
            int calculatedWeight = presentationTaskPercentage + bindingTaskPercentage + readvaluesPercentage + dbSequentialPercentage + DogFilterPercentage;
            // The first weight computed is remembered; if a subtask appears later, for instance
            // the database set, the weight changes and the assertion reports it.
            if(previousProgressWeight == 0)
            {
                previousProgressWeight = calculatedWeight;
            }

            Assert(log,
                calculatedWeight == previousProgressWeight,
                "Different values");

            return new Progress((100 + (presentationTaskPercentage == 0
                ? 0
                    : presentationTask.IsDone() ? presentationTaskPercentage * 100 : 0) +
                (bindingTaskPercentage == 0 ? 0 : bindingTask.IsDone() ? bindingTaskPercentage * 100 : 0) +
                (readvaluesPercentage == 0
                ? 0
                    : readDataTask.GetProgress().Percentage * readvaluesPercentage) +
                (dbSequentialPercentage == 0 ? 0 : dbSequentialTasks.IsDone() ? dbSequentialPercentage * 100 : 0)) / calculatedWeight);
        }
        #endregion

        #region popping helpers

        /// <summary>
        /// Copied once, when the definitions complete; pops remove entries from this copy and leave
        /// the data GetResult uses untouched.
        /// </summary>
        private IDictionary<string, IParameterMetadata> GetUnpoppedDefinitions()
        {
            if(unpoppedDefinitions == null && definitionTask.IsNotNullAndComplete())
            {
                IDictionary<string, IParameterMetadata> metadata = GetMetadataResult();
                unpoppedDefinitions = new Dictionary<string, IParameterMetadata>();
                foreach(KeyValuePair<string, IParameterMetadata> kvp in metadata)
                {
                    unpoppedDefinitions.Add(kvp.Key, kvp.Value);
                }
            }

            return unpoppedDefinitions;
        }

        /// <summary>
        /// The bindings are taken only after the second binding task has also completed, so the
        /// merged set is copied in one step and coupled bindings are not missed.
        /// </summary>
        private IDictionary<string, IList<IParameterBinding>> GetUnpoppedBindings()
        {
            if(unpoppedBindings == null && bindingTask.IsNotNullAndComplete())
            {
                // While the second binding task is pending, the bindings are not taken yet
                if(secondBindingTask == null || secondBindingTask.IsNotNullAndComplete())
                {
                    IDictionary<string, IList<IParameterBinding>> bindingResults = GetBindingsResult();
                    unpoppedBindings = new Dictionary<string, IList<IParameterBinding>>();
                    foreach(KeyValuePair<string, IList<IParameterBinding>> parameterBindings in bindingResults)
                    {
                        unpoppedBindings.Add(parameterBindings);
                    }
                }
            }

            return unpoppedBindings;
        }

        /// <summary>
        /// Built from the presentation task when it is complete, otherwise from the complete
        /// definitions; the dictionary stays null until one of them has finished.
        /// </summary>
        private IDictionary<string, IParameterPresentation> GetUnpoppedPresentations()
        {
            if(unpoppedPresentations == null)
            {
                if(presentationTask != null && presentationTask.State == TaskState.Completed)
                {
                    IDictionary<string, IParameterPresentation> presentationResult = presentationTask.GetResult();
                    this.unpoppedPresentations = new Dictionary<string, IParameterPresentation>();
                    foreach(KeyValuePair<string, IParameterPresentation> done in presentationResult)
                    {
                        this.unpoppedPresentations.Add(done);
                    }
                }
                else if(presentationTask == null && definitionTask != null && definitionTask.State == TaskState.Completed)
                {
                    this.unpoppedPresentations = GetMetadataResult().ToDictionary( k => k.Key, v => v.Value.Presentation );
                }
            }

            return unpoppedPresentations;
        }

        /// <summary>
        /// Built from the group task when it is complete, otherwise from the groups inside the
        /// complete definitions.
        /// </summary>
        private IDictionary<string, DiagnosticObjectGroupCollection> GetUnpoppedDiagnosticObjectGroups()
        {
            if(this.unpoppedDiagnosticObjectGroups == null)
            {
                if(diagnosticObjectGroupsTask != null && diagnosticObjectGroupsTask.State == TaskState.Completed)
                {
                    IDictionary<string, DiagnosticObjectGroupCollection> diagnosticObjectGroupResult = diagnosticObjectGroupsTask.GetResult();
                    unpoppedDiagnosticObjectGroups = new Dictionary<string, DiagnosticObjectGroupCollection>();
                    foreach(KeyValuePair<string, DiagnosticObjectGroupCollection> done in diagnosticObjectGroupResult)
                    {
                        unpoppedDiagnosticObjectGroups.Add(done);
                    }
                }
                else if(diagnosticObjectGroupsTask == null && definitionTask != null && definitionTask.State == TaskState.Completed)
                {
                    this.unpoppedDiagnosticObjectGroups = definitionTask.GetResult().ToDictionary( k => k.Key, v => v.Value.DiagnosticObjectGroups );
                }
            }

            return this.unpoppedDiagnosticObjectGroups;
        }

        /// <summary>
        /// Pops the newly read items from readDataTask on every call and merges them into both the
        /// cumulative and the since-last-match dictionaries; returns null when no values are read.
        /// Timed as popValuesMeasurement.
        /// </summary>
        private IDictionary<Tea2PlusNode, ReadNodeDataResult> GetUnpoppedValues()
        {
            Clock(popValuesMeasurement.Start);

            try
            {
            if(readDataTask != null)
            {
                if(unpoppedValues == null)
                {
                    unpoppedValues = new Dictionary<Tea2PlusNode, ReadNodeDataResult>();
                    newValues = new Dictionary<Tea2PlusNode, ReadNodeDataResult>();
                }

                // Items popped here are gone from readDataTask's progress, so this merge is the
                // only place they are kept.
                if(readDataTask.PopProgressItems() is IDictionary<Tea2PlusNode, ReadNodeDataResult> result)
                {
                    foreach(KeyValuePair<Tea2PlusNode, ReadNodeDataResult> keyValuePair in result)
                    {
                        AddValueToList(keyValuePair.Key, keyValuePair.Value, this.unpoppedValues);
                        AddValueToList(keyValuePair.Key, keyValuePair.Value, this.newValues);
                    }
                }
            }

            return unpoppedValues;
        }
            finally
            {
                Clock(popValuesMeasurement.End);
                Add(popValuesMeasurement);
            }
        }

        /// <summary>
        /// Adds a new node as given; for a known node it adds only the memory ranges and DIDs not
        /// yet present, so the first value received for a key wins. The first insert stores the
        /// same instance in both dictionaries, so a later merge into one is visible through the
        /// other.
        /// </summary>
        private static void AddValueToList(Tea2PlusNode node,
            ReadNodeDataResult value,
            IDictionary<Tea2PlusNode, ReadNodeDataResult> dictionary)
        {
            if(dictionary.ContainsKey(node))
            {
                ReadNodeDataResult existingValue = dictionary[node];
                if(value.MemoryRangeResult != null && value.MemoryRangeResult.Results != null)
                {
                    foreach(KeyValuePair<Tea2PlusMemoryRange, byte[]> keyValuePair in value.MemoryRangeResult.Results)
                    {
                        if(existingValue.MemoryRangeResult == null)
                        {
                            existingValue.MemoryRangeResult = new ReadMemoryRangesTaskResult
                            {
                                Results = new Dictionary<Tea2PlusMemoryRange, byte[]>()
                            };
                        }

                        if(!existingValue.MemoryRangeResult.Results.ContainsKey(keyValuePair.Key))
                    {
                            existingValue.MemoryRangeResult.Results.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
                }

                if(value.DataIdentifierResult != null && value.DataIdentifierResult.Results != null)
                {
                    foreach(KeyValuePair<ushort, byte[]> keyValuePair in value.DataIdentifierResult.Results)
                    {
                        if(existingValue.DataIdentifierResult == null)
                        {
                            existingValue.DataIdentifierResult = new ReadDataIdentifiersTaskResult
                            {
                                Results = new Dictionary<ushort, byte[]>()
                            };
                        }

                        if(!existingValue.DataIdentifierResult.Results.ContainsKey(keyValuePair.Key))
                    {
                            existingValue.DataIdentifierResult.Results.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
                }
            }
            else
            {
                dictionary.Add(node, value);
            }
        }

        /// <summary>
        /// Turns the values that arrived since the last call into the codes whose bindings cover
        /// them: memory ranges by overlap and DIDs by identifier. Then it clears newValues. A code
        /// that fails to build is not matched again unless new data for it arrives. It depends on
        /// unpoppedBindings, which is non-null on the value path.
        /// </summary>
        private IEnumerable<string> PopConcernedCodes()
        {
            List<string> popped = new List<string>();
            foreach(KeyValuePair<Tea2PlusNode, ReadNodeDataResult> newSubscribedValue in this.newValues)
            {
                ReadMemoryRangesTaskResult memoryRange = newSubscribedValue.Value.MemoryRangeResult;
                if(memoryRange != null && memoryRange.Results != null)
                {
                    foreach(Tea2PlusMemoryRange range in memoryRange.Results.Keys)
                    {
                        AddConcernedCodes(popped, newSubscribedValue.Key, range);
                    }
                }

                ReadDataIdentifiersTaskResult didValue = newSubscribedValue.Value.DataIdentifierResult;
                if(didValue != null && didValue.Results != null)
                {
                    foreach(ushort did in didValue.Results.Keys)
                    {
                        AddConcernedNodes(popped, newSubscribedValue.Key, did);
                    }
                }
            }

            this.newValues.Clear();
            return popped;
        }

        /// <summary>
        /// Every remaining definition is emitted at once, and the popped codes are removed
        /// afterwards because the dictionary cannot change while it is enumerated.
        /// </summary>
        private void PopDefinitionTaskProgressItems(IDictionary<string, IParameterMetadata> metadatas, IList<Tea2PlusParameter> result, List<string> popped)
        {
            foreach(KeyValuePair<string, IParameterMetadata> kvp in metadatas)
            {
                result.Add(parameterBuilder.GetParameterWithOnlyDefinition(kvp.Key, areTextsTranslated));
                popped.Add(kvp.Key);
            }

            foreach(string s in popped)
            {
                metadatas.Remove(s);
            }
        }

        /// <summary>
        /// Emits the defined codes that have a binding and that the builder can create; the others
        /// stay in both copies for a later pop.
        /// </summary>
        private void PopBindingTaskProgressItems(IDictionary<string, IParameterMetadata> metadatas, 
            IDictionary<string, IList<IParameterBinding>> bindings,
            IList<Tea2PlusParameter> result, 
            List<string> popped)
        {
            foreach(KeyValuePair<string, IParameterMetadata> kvp in metadatas)
            {
                if(bindings.ContainsKey(kvp.Key))
                {
                    Tea2PlusParameter p = parameterBuilder.TryCreateParameter(kvp.Key, false);
                    if(p != null)
                    {
                        result.Add(p);
                        popped.Add(kvp.Key);
                    }
                }
            }

            foreach(string s in popped)
            {
                metadatas.Remove(s);
                bindings.Remove(s);
            }
        }

        /// <summary>
        /// Builds only the codes touched by new values. A ParameterException skips the code for
        /// now; GetResult builds it again later and records the error. Emitted codes leave the
        /// definition and binding copies.
        /// </summary>
        private void PopReadDataTaskProgressItems(IDictionary<string, IParameterMetadata> metadatas,
            IDictionary<string, IList<IParameterBinding>> bindings,
            IDictionary<Tea2PlusNode, ReadNodeDataResult> values,
            IList<Tea2PlusParameter> result,
            List<string> popped)
        {
            foreach(string code in PopConcernedCodes())
            {
                try
                {
                    Tea2PlusParameter p = parameterBuilder.TryCreateParameter(code, true);

                    if(p != null)
                    {
                        result.Add(p);
                        popped.Add(code);
                    }
                }
                catch(ParameterException)
                {
                }
            }

            foreach(string s in popped)
            {
                metadatas.Remove(s);
                bindings.Remove(s);
            }
        }
        #endregion

        #region helpers

        /// <summary>
        /// Checks every unpopped code against the range; the node is not used for matching.
        /// </summary>
        private void AddConcernedCodes(IList<string> codes, Tea2PlusNode node, Tea2PlusMemoryRange range)
        {
            foreach(KeyValuePair<string, IList<IParameterBinding>> parameterBinding in unpoppedBindings)
            {
                AddConcernedCodes(codes, range, parameterBinding.Key, parameterBinding.Value);
            }
        }

        /// <summary>
        /// A code counts when any of its address bindings overlaps the range, even partly; each
        /// code is listed once.
        /// </summary>
        private static void AddConcernedCodes(IList<string> codes, Tea2PlusMemoryRange range, string code,
            IEnumerable<IParameterBinding> bindings)
        {
            foreach (IParameterBinding binding in bindings)
            {
                if(binding.CurrentReadAccessType == ParameterAccessType.Address)
                {
                    Tea2PlusMemoryRange addressRange
                        = Tea2PlusMemoryRange.GetTea2PlusMemoryRange(binding.GetAddressBinding().MemoryRange);

                    if(addressRange.Intersection(range) != null && !codes.Contains(code))
                    {
                        codes.Add(code);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by DID alone, on any node, against all unpopped bindings.
        /// </summary>
        private void AddConcernedNodes(List<string> codes, Tea2PlusNode node, ushort did)
        {

            foreach(KeyValuePair<string, IList<IParameterBinding>> parameterBinding in unpoppedBindings)
            {
                AddConcernedCodes(codes, did, parameterBinding.Key, parameterBinding.Value);
            }

        }

        /// <summary>
        /// A code counts when one of its DID bindings uses exactly this identifier; each code is
        /// listed once.
        /// </summary>
        private static void AddConcernedCodes(List<string> codes, ushort did, string code,
            IEnumerable<IParameterBinding> bindings)
        {
            foreach(IParameterBinding binding in bindings.Where(x => x.CurrentReadAccessType == ParameterAccessType.Did))
            {
                if(binding.GetDIDBinding().DataIdentifier == did && !codes.Contains(code))
                {
                    codes.Add(code);
                }
            }
        }

        #endregion
    }
}
