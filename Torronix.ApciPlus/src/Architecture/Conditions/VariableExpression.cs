/*
 * Names a context variable and evaluates to whatever the context returns for that name, or to null
 * when no context is given.
 */
using System;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    [System.Serializable]
    internal sealed class VariableExpression : BaseExpression, IVariableExpression
    {
        public VariableExpression(string variable)
        {
            // A null name is stored as an empty string, so Variable and ToString never yield null.
            this.variable = (variable == null) ? "" : variable;
        }

        public override object Evaluate(IEvaluationContext context)
        {
            if (context == null)
            {
                return null;
            }

            return context.GetValue(this.variable);
        }

        public override string ToString()
        {
            return ToString(this.variable);
        }


        //Properties
        public string Variable
        {
            get { return this.variable; }
        }

        private string variable;
    }
}
