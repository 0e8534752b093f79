/*
 * Reads parameters by wrapping one inner request task, chosen once in the constructor and added as
 * the only member of the sequential set. All progress, error, disposal, text and result calls are
 * forwarded to that task. The node-family split path is taken only when three things hold: a
 * parameter-code source is given, bindings or conversion reference values are requested, and the
 * filter is an AND of one ParameterMswNodeFamilyFilter with a remainder free of node-family and
 * access-mode filters. Rearrange first moves the node-family filter to the outer right of nested
 * ANDs so that this check can find it. ParameterFilterAndMswNodeFamilyFilter stores the two halves
 * in fields that the constructor then passes to the split task, so it must run before that task is
 * built.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Commands;
using Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ParameterRequestTask : SequentialTaskSet
    {
        /// <summary>
        /// Assigned once in the constructor on either branch, so every forwarding override below
        /// can dereference it.
        /// </summary>
        internal IParameterRequestTask actualTask;

        /// <summary>
        /// Set together with parameterDependentFilter only when
        /// ParameterFilterAndMswNodeFamilyFilter returns true; otherwise both stay null, and only
        /// the split branch reads them.
        /// </summary>
        private IFilterExpression<IParameterFilter> mswDependentFilter;
        private IFilterExpression<IParameterFilter> parameterDependentFilter;

        internal ParameterRequestTask(IDiagnosticServices appLayer
            , ushort sa, IVehicle vehicle
            , FilterExpression<IParameterFilter> filter
            , IParameterDataSource parameterDataSource
            , ISecuritySource securitySource
            , ITextDataSource textDataSource
            , IDiagnosticObjectGroupDataSource diagnosticObjectGroupDataSource
            , IParameterCodesSource parameterCodeSource
            , IParameterProperties parameterProperties
            , ParameterAccessType preferredAccess
            , int priority
            , bool abortOnError
            , ParameterContext context
            , Fingerprint fingerprint
            , bool optimizeRanges
            , ICommandControl commandControl)
        : base(priority)
        {
            // The order of the && operands matters: the filter check must run first, because it
            // fills the two fields used below. Short-circuit evaluation means a null
            // parameterCodeSource skips both later checks, and parameterProperties is only
            // dereferenced once the filter has matched.
            if (parameterCodeSource != null && ParameterFilterAndMswNodeFamilyFilter(filter) && ShallReadBindings(parameterProperties))
            {
                // Receives the node-family part and the remaining filter separately instead of the
                // original filter expression.
                actualTask = new ParameterAndMswNodeFamilyParameterRequestTask(appLayer
                , sa, vehicle
                , mswDependentFilter
                , parameterDependentFilter
                , parameterDataSource
                , securitySource
                , textDataSource
                , diagnosticObjectGroupDataSource
                , parameterCodeSource
                , parameterProperties
                , preferredAccess
                , priority
                , abortOnError
                , context
                , fingerprint
                , optimizeRanges
                , commandControl);
            }
            else
            {
                // Used for every filter shape that does not split cleanly, and whenever bindings
                // are not requested; no parameter-code source is passed.
                actualTask = new GenericParameterRequestTask(appLayer
                , sa, vehicle
                , filter
                , parameterDataSource
                , securitySource
                , textDataSource
                , diagnosticObjectGroupDataSource
                , parameterProperties
                , preferredAccess
                , priority
                , abortOnError
                , context
                , fingerprint
                , optimizeRanges
                , commandControl);
            }

            // The wrapped task is the set's only member, so running the set runs exactly this
            // request.
            base.Add(actualTask);
            
        }

        /// <summary>
        /// True only for a single leaf whose filter object is a ParameterMswNodeFamilyFilter; AND
        /// or OR nodes and other leaves give false.
        /// </summary>
        static private bool IsMswNodeNameFilter(IFilterExpression<IParameterFilter> filter)
        {
            SingleExpression<IParameterFilter> eqFilter = filter as SingleExpression<IParameterFilter>;
            return eqFilter != null ? eqFilter.FilterObject is ParameterMswNodeFamilyFilter : false;
        }

        /// <summary>
        /// Works bottom-up on AND nodes only; OR nodes and leaves come back unchanged. Example for
        /// ((M &amp; P) &amp; A): the left child rearranges to (M &amp; P), its Left is M, so the
        /// result is ((A &amp; P) &amp; M). Only the direct children of a child AND are inspected,
        /// and the left side is tried before the right.
        /// </summary>
        internal static IFilterExpression<IParameterFilter> Rearrange(IFilterExpression<IParameterFilter> filter)
        {
            // Rearrange logical expression with ParameterMswNodeNameFilter in last position
            BinaryExpression<IParameterFilter> andExpr = filter as BinaryExpression<IParameterFilter>;
            if (andExpr != null && andExpr.OpType == FilterOperation.AND)
            {
                IFilterExpression<IParameterFilter> arrLeft = Rearrange(andExpr.Left);
                IFilterExpression<IParameterFilter> arrRigth = Rearrange(andExpr.Right);

                // ((A & P) & M)
                if (arrLeft is BinaryExpression<IParameterFilter> arrLeftExpr && arrLeftExpr.OpType == FilterOperation.AND)
                {
                    if (IsMswNodeNameFilter(arrLeftExpr.Left))
                        return FilterExpression<IParameterFilter>.And((IFilterExpression<IParameterFilter>)FilterExpression<IParameterFilter>.And(arrRigth, arrLeftExpr.Right), arrLeftExpr.Left);
                    if (IsMswNodeNameFilter(arrLeftExpr.Right))
                        return FilterExpression<IParameterFilter>.And((IFilterExpression<IParameterFilter>)FilterExpression<IParameterFilter>.And(arrRigth, arrLeftExpr.Left), arrLeftExpr.Right);
                }

                // (P & (N & A))
                if (arrRigth is BinaryExpression<IParameterFilter> arrRigthExpr && arrRigthExpr.OpType == FilterOperation.AND)
                {
                    if (IsMswNodeNameFilter(arrRigthExpr.Left))
                        return FilterExpression<IParameterFilter>.And((IFilterExpression<IParameterFilter>)FilterExpression<IParameterFilter>.And(arrLeft, arrRigthExpr.Right), arrRigthExpr.Left);
                    if (IsMswNodeNameFilter(arrRigthExpr.Right))
                        return FilterExpression<IParameterFilter>.And((IFilterExpression<IParameterFilter>)FilterExpression<IParameterFilter>.And(arrLeft, arrRigthExpr.Left), arrRigthExpr.Right);
                }
            }

            // If no pattern matched, the original node is returned, not one built from the
            // rearranged children.
            return filter;
        }

        private Boolean ParameterFilterAndMswNodeFamilyFilter(FilterExpression<IParameterFilter> filter)
        {
            // Only a top-level AND after rearranging qualifies; a single leaf or an OR returns
            // false.
            if (Rearrange(filter) is BinaryExpression<IParameterFilter> andExpr && andExpr.OpType == FilterOperation.AND)
            {
                SingleExpression<IParameterFilter> left = andExpr.Left as SingleExpression<IParameterFilter>;
                SingleExpression<IParameterFilter> rigth = andExpr.Right as SingleExpression<IParameterFilter>;

                // The left side is tried first. The other side must hold no further node-family or
                // access-mode filter, so M & (P & M2) is rejected.
                if (left != null && left.FilterObject is ParameterMswNodeFamilyFilter && ContainsNoMswDependentFilter(andExpr.Right))
                {
                    this.mswDependentFilter = left;
                    // The remainder may be any expression, not only a single leaf.
                    this.parameterDependentFilter = andExpr.Right;
                    return true;
                }
                else if (rigth != null && rigth.FilterObject is ParameterMswNodeFamilyFilter && ContainsNoMswDependentFilter(andExpr.Left))
                {
                    this.mswDependentFilter = rigth;
                    this.parameterDependentFilter = andExpr.Left;
                    return true;
                }
            }

            return false;
        }

        protected bool ShallReadBindings(IParameterProperties parameterProperties)
        {
            // Either flag alone is enough to choose the split path.
            return parameterProperties.HasFlag(ParameterProperty.Binding) || parameterProperties.HasFlag(ParameterProperty.ConvRefValue);
        }

        private bool ContainsNoMswDependentFilter(IFilterExpression<IParameterFilter> filterExpression)
        {
            // An access-mode filter in the remainder also keeps the whole request on the generic
            // path.
            if (filterExpression.Contains(typeof(ParameterMswNodeFamilyFilter)) || filterExpression.Contains(typeof(ParameterAccessModeFilter)))
            {
                return false;
            }

            return true;
        }
        

        public override void Dispose() { actualTask.Dispose(); }

        public override Exception Exception { get { return actualTask.Exception; } }

        public override Progress GetProgress() { return actualTask.GetProgress(); }

        public override object PopProgressItems() { return actualTask.PopProgressItems(); }

        public override string ToString() { return actualTask.ToString(); }
        /// <summary>
        /// The pre-increment passes nestingLevel + 1, so the inner task is rendered one nesting
        /// level deeper than this wrapper.
        /// </summary>
        public override string ToString(int nestingLevel) { return actualTask.ToString(++nestingLevel); }

        /// <summary>
        /// Dispatches on the concrete type because each inner task exposes its own GetResult. Null
        /// is returned only if actualTask holds some other type.
        /// </summary>
        internal Tea2Plus.Results.ParameterResults GetResult()
        {
            if (actualTask is GenericParameterRequestTask generic)
                return generic.GetResult();
            if (actualTask is ParameterAndMswNodeFamilyParameterRequestTask nodeFamily)
                return nodeFamily.GetResult();
            return null;
        }
    }
}
