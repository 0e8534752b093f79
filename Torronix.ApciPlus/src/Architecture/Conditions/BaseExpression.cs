/*
 * Base for condition expressions. It records whether the expression was written in parentheses,
 * which the text form reproduces, and holds an export-error flag. It also offers numeric type
 * checks for subclasses that evaluate.
 */
using System;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    [Serializable]
    internal abstract class BaseExpression : IExpression, IBaseExpression
    {
        protected bool hasParentheses; 
        protected bool exportError;

        protected BaseExpression()
        {
            this.hasParentheses = false;
            this.exportError = false;
        }

		public bool HasParentheses
		{
			get
			{
				return this.hasParentheses;
			}
			set
			{
				this.hasParentheses = value;
			}
		}

        public bool ExportError
        {
            get
            {
                return this.exportError;
            }
            set
            {
                this.exportError = value;
            }
        }

		public abstract object Evaluate(IEvaluationContext context);
        
		/// <summary>
		/// The flag is stored on the instance before evaluation, so it stays set for later calls to
		/// the one-argument Evaluate.
		/// </summary>
		public object Evaluate(IEvaluationContext context, bool exportError)
		{
			this.exportError = exportError;
			return this.Evaluate(context);
		}

        /// <summary>
        /// Subclasses pass in their own text; for example, "a + b" becomes "(a + b)" when
        /// HasParentheses is set.
        /// </summary>
        protected string ToString(string expression)
        {
            if (hasParentheses)
                return "(" + expression + ")";

            return expression;
        }

        protected bool IsFloatingPoint(object value)
        {
            return ((value is float) || (value is double));
        }

        /// <summary>
        /// Covers the eight integral types. char and decimal count as neither integer nor floating
        /// point.
        /// </summary>
        protected bool IsInteger(object value)
        {
            return ((value is sbyte) || (value is byte) || 
                (value is ushort) || (value is short) || (value is uint) || 
                (value is int) || (value is long) || (value is ulong));
        }
    }
}
