/*
 * Parameter filter that selects by a list of parameter code strings. Clone copies the list, and
 * Parse builds a filter from the text form that ToString produces.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    using System;
    using System.Collections.Generic;
    using Torronix.ApciPlus.Architecture;
    using Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest;
    using Torronix.ApciPlus.Utilities;

    [Serializable]
    public class ParameterCodeFilter : ITea2PlusParameterFilter
    {
        private readonly List<string> parameterCodes = new List<string>();

        public ParameterCodeFilter()
        {
        }

        public ParameterCodeFilter(IEnumerable<string> ParameterCodes)
        {
            this.parameterCodes.AddRange(ParameterCodes);
        }

        public List<string> ParameterCodes
        {
            get { return this.parameterCodes; }
        }

        object IFilter.Clone()
        {
            return this.Clone();
        }

        public ParameterCodeFilter Clone()
        {
            return new ParameterCodeFilter(parameterCodes);
        }
        
        public override string ToString()
        {
            // The codes are formatted through FormattedArray with "{0}" per item and a comma
            // separator, then wrapped as TypeName(...).
            var array = new FormattedArray<string>("{0}", ",", ParameterCodes.ToArray());
            return string.Format("{0}({1})", this.GetType().Name, array);
        }

        /// <summary>
        /// Creates a new Parameter Code expression
        /// </summary>
        /// <param name="expressionString">Expression form must be: ParameterCodeFilter(ParameterClassTypeId_Rev,ParameterClassTypeId_Base)</param>
        /// <returns>New Expression</returns>
        public static IFilter Parse(string expressionString)
        {
            int index = expressionString.IndexOf('(');

            // Arguments are kept as raw strings with no trimming or validation, so
            // "ParameterCodeFilter(A, B)" gives "A" and " B". With no '(' the whole string becomes
            // the argument text.
            string argumentText = expressionString.Substring(index + 1).TrimEnd(new char[] { ')' });
            string[] arguments = argumentText.Length == 0 ? new string[0] : argumentText.Split(new char[] { ',' });

            return new ParameterCodeFilter(arguments);
        }
    }
}
