using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Architecture
{
    [Serializable]
    public abstract class FilterExpression<I> : IFilterExpression<I> where I : IFilter
    {
        /// <summary>
        /// As a static field of a generic class, there is one logger per closed type I, shared by
        /// all nodes of that type.
        /// </summary>
        internal static readonly DoubleLog log = new DoubleLog(typeof(FilterExpression<I>));

        public abstract void Accept(IExpressionVisitior<I> visitor);

        public abstract IFilterExpression<I> Clone();
        public abstract override string ToString();

        /// <summary>
        ///     Returns the operation type of the current expression node
        /// </summary>
        public FilterOperation OpType { get; protected set; }

        /// <summary>
        ///     Returns the type of the filter
        /// </summary>
        public Type FilterType => typeof(I);

        /// <summary>
        ///     Checks whether the expression contains the filterType
        /// </summary>
        /// <typeparam name="Q">FilterType</typeparam>
        /// <returns>true if the filter is found in the given expression</returns>
        public bool Contains<Q>(Q filter) where Q : IFilter
        {
            // Uses the filter's runtime type rather than Q, so a derived filter passed as its base
            // type is searched as the derived type; a null reference throws
            // NullReferenceException.
            return this.Contains(filter.GetType());
        }

        public bool Contains(Type t)
        {
            if (!IsValidType(t))
            {
                return false;
            }

            return ContainsRecursive(t, this);
        }

        /// <summary>
        ///     Checks whether the expression contains the filterType
        /// </summary>
        /// <param name="T">FilterType</param>
        /// <returns>true if the filter is found in the given expression</returns>
        private static bool ContainsRecursive(Type T, IFilterExpression<I> expression)
        {
            if (expression is SingleExpression<I> singleExpression)
            {
                // Exact type equality: a node holding a subclass of T does not match T. A single
                // node that does not match falls through the checks below and returns false, as do
                // constant nodes.
                if (singleExpression.FilterObject.GetType().Equals(T))
                {
                    return true;
                }
            }

            if (expression is UnaryExpression<I> unaryExpression)
            {
                return ContainsRecursive(T, unaryExpression.Child);
            }

            if (!(expression is BinaryExpression<I> bExp))
            {
                return false;
            }

            // Left is searched before right, and the search stops at the first match.
            if (ContainsRecursive(T, bExp.Left))
            {
                return true;
            }

            if (ContainsRecursive(T, bExp.Right))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Gets the filters that matches type F current expression
        ///     F must be a subclass of I
        /// </summary>
        /// <typeparam name="F">a Subclass of the Filter/FilterType defined by this Expression</typeparam>
        /// <returns>An IList of filters that  matches filter type F or an empty list if nothing is found</returns>
        public List<F> GetFilters<F>() where F : I
        {
            var result = new List<F>();

            if (!IsValidType(typeof(F)))
            {
                return result;
            }

            // Results are collected depth first, left before right; for example, And[A1, Not[A2]]
            // with both filters of type F yields [A1, A2].
            GetFilterRecursive(this, result);
            return result;
        }

        /// <summary>
        ///     Checks whether expression graph is defined by only instances of F
        /// </summary>
        /// <param name="expression">The expression graph to compare</param>
        /// <typeparam name="F">The type to compare</typeparam>
        /// <returns>true if expression graph contains only F else false</returns>
        internal static bool ContainsOnly<F>(IFilterExpression<I> expression) where F : IFilter
        {
            if (expression is SingleExpression<I> singleExpression)
            {
                // Uses is, so subclasses of F count, unlike the exact match in Contains and
                // GetFilters.
                return singleExpression.FilterObject is F;
            }

            if (expression is UnaryExpression<I> unaryExpression)
            {
                return ContainsOnly<F>(unaryExpression.Child);
            }

            if (!(expression is BinaryExpression<I> bExp))
            {
                // Constant nodes, and any other node class, hold no filter and count as matching,
                // so And[F1, True] gives true and a lone True constant also gives true.
                return true;
            }

            return ContainsOnly<F>(bExp.Left) && ContainsOnly<F>(bExp.Right);
        }

        /// <summary>
        ///     Searches the given expression tree for a common filter F filter or subclass
        /// </summary>
        /// <typeparam name="F">The comparing type</typeparam>
        /// <param name="expression">the expression graph to search</param>
        /// <param name="result">the result F if it was found</param>
        private static void GetFilterRecursive<F>(IFilterExpression<I> expression, List<F> result) where F : I
        {
            if (expression is SingleExpression<I> singleExpression)
            {
                // Only nodes whose filter type equals F exactly are added, so the cast cannot
                // fail.
                if (singleExpression.FilterObject.GetType().Equals(typeof(F)))
                {
                    result.Add((F)singleExpression.FilterObject);
                }
            }

            if (expression is UnaryExpression<I> unaryExpression)
            {
                GetFilterRecursive(unaryExpression.Child, result);
            }

            if (!(expression is BinaryExpression<I> bExp))
            {
                return;
            }

            GetFilterRecursive(bExp.Left, result);
            GetFilterRecursive(bExp.Right, result);
        }

        /// <summary>
        ///     Checkes whether the given type is a valid FilterType
        /// </summary>
        /// <param name="T">the type to compare</param>
        /// <returns>True if the type is a valid filterType else false</returns>
        internal static bool IsValidType(Type T)
        {
            var typeInfo = IntrospectionExtensions.GetTypeInfo(T);

            if (!T.Equals(typeof(BinaryExpression<I>)))
            {
                if (!typeInfo.ImplementedInterfaces.Any(i => i == typeof(I)) && !T.IsSubclassOf(typeof(I)))
                {
                    return false;
                }
            }

            return true;
        }

        #region CreationOperations

        /// <summary>
        ///     Creates a constant expression of type True
        /// </summary>
        /// <returns>a TrueConstatntExpression</returns>
        public static TrueConstant<I> True()
        {
            // Each call returns a fresh constant that carries no filter, so tree queries find
            // nothing in it.
            return new TrueConstant<I>();
        }

        /// <summary>
        ///     Creates a constant expression of type False
        /// </summary>
        /// <returns>a FalseConstant</returns>
        public static FalseConstant<I> False()
        {
            return new FalseConstant<I>();
        }

        /// <summary>
        ///     Creates an Or-operation on left and right expression
        /// </summary>
        /// <param name="left">left value</param>
        /// <param name="right">right value</param>
        /// <returns>a  BinaryExpression<I> of OR-Operation</returns>
        public static BinaryExpression<I> Or(I left, I right)
        {
            // Each raw filter is wrapped in a new SingleExpression, which runs its non-null check
            // on it.
            return Or(new SingleExpression<I>(left), new SingleExpression<I>(right));
        }

        /// <summary>
        ///     Creates an Or-operation on left and right expression
        /// </summary>
        /// <param name="left">left value</param>
        /// <param name="right">right value</param>
        /// <returns>a  BinaryExpression<I> of OR-Operation</returns>
        public static BinaryExpression<I> Or(I left, FilterExpression<I> right)
        {
            return Or(new SingleExpression<I>(left), right);
        }

        /// <summary>
        ///     Creates an Or-operation on left and right expression
        /// </summary>
        /// <param name="left">left value</param>
        /// <param name="right">right value</param>
        /// <returns>a  BinaryExpression<I> of OR-Operation</returns>
        public static BinaryExpression<I> Or(IFilterExpression<I> left, I right)
        {
            return Or(left, new SingleExpression<I>(right));
        }

        /// <summary>
        ///     Creates an Or-operation on left and right expression
        /// </summary>
        /// <param name="left">left value</param>
        /// <param name="right">right value</param>
        /// <returns>a BinaryExpression<I> of OR-Operation</returns>
        public static BinaryExpression<I> Or(IFilterExpression<I> left, IFilterExpression<I> right)
        {
            // All Or overloads end here; the node keeps the given left and right references, so
            // later changes to those subtrees show up in this tree too.
            return new BinaryExpression<I>(FilterOperation.Or, left, right);
        }

        /// <summary>
        ///     Creates an And-operation on left and right expression
        /// </summary>
        /// <param name="left">left value</param>
        /// <param name="right">right value</param>
        /// <returns>a BinaryExpression<I> of AND-Operation</returns>
        public static BinaryExpression<I> And(IFilterExpression<I> left, I right)
        {
            return And(left, new SingleExpression<I>(right));
        }

        /// <summary>
        ///     Creates an And-operation on left and right expression
        /// </summary>
        /// <param name="left">left value</param>
        /// <param name="right">right value</param>
        /// <returns>a BinaryExpression<I> of AND-Operation</returns>
        public static BinaryExpression<I> And(I left, IFilterExpression<I> right)
        {
            return And(new SingleExpression<I>(left), right);
        }

        /// <summary>
        ///     Creates an And-operation on left and right expression
        /// </summary>
        /// <param name="left">left value</param>
        /// <param name="right">right value</param>
        /// <returns>a BinaryExpression<I> of AND-Operation</returns>
        public static BinaryExpression<I> And(I left, I right)
        {
            return And(new SingleExpression<I>(left), new SingleExpression<I>(right));
        }

        /// <summary>
        ///     Creates an And-operation on left and right expression
        /// </summary>
        /// <param name="left">left value</param>
        /// <param name="right">right value</param>
        /// <returns>a BinaryExpression<I> of AND-Operation</returns>
        public static BinaryExpression<I> And(IFilterExpression<I> left, IFilterExpression<I> right)
        {
            // All And overloads end here, with the same shared-reference behavior as Or.
            return new BinaryExpression<I>(FilterOperation.And, left, right);
        }

        /// <summary>
        ///     Create an Not-Operation on child expression
        /// </summary>
        /// <param name="child">the child expression</param>
        /// <returns>a UnaryExpression<I> of NOT-Operation</returns>
        public static UnaryExpression<I> Not(FilterExpression<I> child)
        {
            // Not only takes a FilterExpression<I> child, so a raw filter must first be wrapped,
            // for example in a SingleExpression.
            return new UnaryExpression<I>(FilterOperation.Not, child);
        }

        #endregion
    }
}
