/*
 * Parameter filter holding a single controllable flag. It has a text form that ToString writes and
 * Parse reads back.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    using System;
    using Torronix.ApciPlus.Architecture;
    using Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest;

    [Serializable]
    public class ParameterControllableFilter : ITea2PlusParameterFilter
    {
        private readonly bool isControllable;

        public ParameterControllableFilter(bool isControllable)
        {
            this.isControllable = isControllable;
        }

        public bool IsControllable
        {
            get { return this.isControllable; }
        }

        object IFilter.Clone()
        {
            return this.Clone();
        }

        public ParameterControllableFilter Clone()
        {
            return new ParameterControllableFilter(isControllable);
        }

        public override string ToString()
        {
            // A bool formats as True or False, and Parse accepts that form because bool.Parse
            // ignores case.
            return string.Format("{0}({1})", this.GetType().Name, this.IsControllable);
        }

        /// <summary>
        /// Creates a new Parameter Controllable expression
        /// </summary>
        /// <param name="expressionString">Expression form must be: ParameterControllableFilter(true|false)</param>
        /// <returns>New Expression</returns>
        public static IFilter Parse(string expressionString)
        {
            int index = expressionString.IndexOf('(');
            // bool.Parse accepts only true or false, ignoring case and surrounding whitespace. It
            // throws FormatException otherwise, for example on "ParameterControllableFilter(yes)".
            bool isControllable = bool.Parse(expressionString.Substring(index + 1).TrimEnd(new char[] { ')' }));
            return new ParameterControllableFilter(isControllable);
        }
    }
}
