/*
 * Parameter filter that selects by a list of access modes. It has a text form that ToString writes
 * and Parse reads back. Clone copies the list, so a copy and its original can change separately,
 * and the class is marked Serializable.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Torronix.ApciPlus.Architecture;
    using Torronix.ApciPlus.Architecture.Entities;
    using Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest;

    [Serializable]
    public class ParameterAccessModeFilter : ITea2PlusParameterFilter
    {
        private readonly List<AccessModeType> parameterAccessModes = new List<AccessModeType>();

        public ParameterAccessModeFilter()
        {
        }

        public ParameterAccessModeFilter(IEnumerable<AccessModeType> accessModes)
        {
            // AddRange copies the modes, so later changes to the source sequence do not reach the
            // filter. A null sequence throws ArgumentNullException.
            this.parameterAccessModes.AddRange(accessModes);
        }

        public List<AccessModeType> ParameterAccessModes
        {
            get { return this.parameterAccessModes; }
        }

        object IFilter.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Creates a new Parameter Access Mode expression
        /// </summary>
        /// <param name="expressionString">Expression form must be: ParameterAccessModeFilter(HUMAN_MACHINE_INTERFACE,DIAGNOSTIC)</param>
        /// <returns>New Expression</returns>
        public static ParameterAccessModeFilter Parse(string expressionString)
        {
            int index = expressionString.IndexOf('(');

            // Takes everything after the first '(', removes trailing ')' and splits on commas, so
            // the documented example yields two arguments. Without a '(', IndexOf returns -1 and
            // the whole string is split.
            string[] arguments = expressionString.Substring(index + 1).TrimEnd(new char[] { ')' }).Split(new char[] { ',' });
            List<AccessModeType> accessModes = new List<AccessModeType>();
            foreach (string argument in arguments)
            {
                AccessModeType enumValue;
                // Matching ignores case. Text that matches no name is skipped; an empty argument
                // list "()" therefore yields no entries.
                if (System.Enum.TryParse<AccessModeType>(argument, true, out enumValue))
                {
                    accessModes.Add(enumValue);
                }
            }

            return new ParameterAccessModeFilter(accessModes);
        }

        public ParameterAccessModeFilter Clone()
        {
            return new ParameterAccessModeFilter(parameterAccessModes);
        }

        public override string ToString()
        {
            int count = 0;
            StringBuilder sb = new StringBuilder();
            foreach (var accessMode in this.ParameterAccessModes)
            {
                // A comma goes before every entry except the first, so an empty list gives
                // "ParameterAccessModeFilter()".
                if (count++ > 0)
                {
                    sb.Append(',');
                }

                sb.Append(accessMode.ToString());
            }

            return string.Format("{0}({1})", this.GetType().Name, sb);
        }
    }
}
