/*
 * A literal value in a condition expression. Evaluate ignores the context and returns the stored
 * value, and ToString reproduces the value as expression text.
 */
using System;
using System.Reflection;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    [Serializable]
    internal sealed class PrimitiveExpression : BaseExpression, IPrimitiveExpression
    {
        private object value;
        private bool isHex;

        public PrimitiveExpression(object value)
        {
            this.value = value;
            this.isHex = false;
        }

        public PrimitiveExpression(object value, bool isHex)
        {
            this.value = value;
            this.isHex = isHex;
        }

        /// <summary>
        /// Enum literals evaluate as Int64, matching how context variables return enums.
        /// </summary>
        public override object Evaluate(IEvaluationContext context)
        {
            // Enum values are returned as Int64.
            if (value != null && value.GetType().GetTypeInfo().IsEnum)
                return Convert.ToInt64(value);  // Convert to int64 instead of int32 due to issue with: Ventilation Interior c_x0020_2102 (uint32 val 4292385005)

            return value;
        }

		/// <summary>
		/// Strings are wrapped in single quotes as they are, and null becomes "null". Hex values
		/// print as 0x with upper-case digits, so 255 gives "0xFF", and everything else uses its
		/// own ToString. Parentheses are then added if HasParentheses is set.
		/// </summary>
		public override string ToString()
		{
			string l = "null";
			if (this.value != null)
				if (this.value is string)
					l = string.Format("'{0}'", this.value.ToString());
				else
					if (this.isHex)
						l = string.Format("0x{0:X}", this.value);
				else
					l = this.value.ToString();

			return ToString(l);
		}

		public object Value
		{
			get
			{
				return value;
			}
		}

		public bool IsHex
		{
			get
			{
				return isHex;
			}
		}

    }
}
