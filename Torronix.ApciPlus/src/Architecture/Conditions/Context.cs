/*
 * Stores named variables for evaluating conditions and resolves names that may carry dotted
 * property paths. A name such as car.Engine.Rpm is split at its first dot: car selects the stored
 * variable, and Engine.Rpm goes to a BoundContextVariable that walks the properties of that
 * variable's value. Contexts can be chained through ParentContext. Additions propagate upward by
 * default, so a parent sees variables added to a child.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    internal class Context : IDisposable, IEvaluationContext
    {
        private Dictionary<string, ContextVariable> variables;

        public Context()
        {
            this.variables = new Dictionary<string, ContextVariable>();
        }

        /// <summary>
        /// Uses Dictionary.Add, so two variables with the same name make the constructor throw
        /// ArgumentException.
        /// </summary>
        public Context(IEnumerable<ContextVariable> variables)
        {
            this.variables = new Dictionary<string, ContextVariable>();

            foreach (ContextVariable variable in variables)
            {
                this.variables.Add(variable.Name, variable);
            }
        }

        public void Add(IContextVariable variable)
        {
            this.Add(variable, true);
        }

        /// <summary>
        /// A variable that is not a ContextVariable is ignored, and an existing name is
        /// overwritten. The parent is called with persistInParent set to true, so the variable
        /// climbs the whole chain of ancestors.
        /// </summary>
        public void Add(IContextVariable variable, bool persistInParent)
        {
            ContextVariable contextVariable = variable as ContextVariable;

            if (contextVariable == null) return;

            if (variables.ContainsKey(contextVariable.Name))
            {
                variables[contextVariable.Name] = contextVariable;
            }
            else
            {
                variables.Add(variable.Name, contextVariable);
            }

            // If present, also add it to the parent context
            if (persistInParent && ParentContext != null)
                ParentContext.Add(variable,true);
        }

        public void Delete(ContextVariable variable)
        {
            Delete(variable.Name);
        }

        public void Delete(string variable)
        {
            if (variables.ContainsKey(variable))
            {
                variables.Remove(variable);
            }
        }

        public void Clear()
        {
            variables.Clear();
        }

        /// <summary>
        /// Example: with variable car holding an object, "car.Engine.Rpm" gives varName car and
        /// propName Engine.Rpm. The bound variable then reads Engine, then Rpm. An unknown root
        /// name yields null, as does any property the bound lookup cannot read.
        /// </summary>
        private object this[string variable]
        {
            get
            {
                string varName = variable;
                string propName = null;

                // See if we're dealing with a bound variable
                if (variable.IndexOf('.') != -1)
                {
                    varName = variable.Substring(0, variable.IndexOf('.'));
                    propName = variable.Substring(variable.IndexOf('.') + 1);
                }

                if (variables.ContainsKey(varName))
                {
                    // Retrieve the context variables value
                    var contextValue = variables[varName].Value;

                    if (propName != null)
                    {
                        if (contextValue == null) return null;

                        BoundContextVariable bound = new BoundContextVariable("",contextValue.GetType(), propName, contextValue);

                        // Fetch the property of the context value as the actual value of this variable
                        return bound.Value;
                    }

                    // Not a bound property, just return the value itself.
                    return contextValue;
                }

                return null;
            }
        }

        public object GetValue(string variable)
        {
            return this[variable];
        }

        /// <summary>
        /// A true result means only that the root variable exists. A failed reflection write inside
        /// the bound variable is swallowed and still returns true. For a dotted name, the stored
        /// value is changed in place through its property, and the variable itself is not replaced.
        /// </summary>
        public bool SetValue(string variable, object value)
        {
            string varName = variable;
            string propName = null;

            // See if we're dealing with a bound variable
            if (variable.IndexOf('.') != -1)
            {
                varName = variable.Substring(0, variable.IndexOf('.'));
                propName = variable.Substring(variable.IndexOf('.') + 1);
            }

            if (variables.ContainsKey(varName))
            {
                if (propName != null)
                {
                    // Retrieve the context variables value
                    var contextValue = variables[varName].Value;

                    if (contextValue == null) return false;

                    BoundContextVariable bound = new BoundContextVariable("", contextValue.GetType(), propName, contextValue);

                    // Set the property of the context value
                    bound.Value = value;
                }
                else
                    // Not a bound property, set the value itself.
                    variables[varName].Value = value;

                return true;
            }

            return false;
        }

        public Context ParentContext { get; set; }

        #region ICloneable Members
        /// <summary>
        /// The new context gets its own dictionary but shares the same ContextVariable objects.
        /// SetValue on a plain name in the clone therefore also changes the original's variable.
        /// </summary>
        public object Clone()
        {
            return new Context(variables.Values) { ParentContext = this.ParentContext };
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// The dictionary is set to null, so the context must not be used after disposal.
        /// </summary>
        public void Dispose()
        {
            variables.Clear();
            variables = null;
        }
        #endregion
    }
}
