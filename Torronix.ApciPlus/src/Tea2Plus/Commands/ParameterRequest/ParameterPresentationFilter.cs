/*
 * Filters parameters by presentation: holds a list of presentations, each a set of
 * PresentationFlags, and converts it to and from text. ToString writes the entries joined by " OR
 * " inside "ParameterPresentationFilter(...)" and brackets any entry whose text contains a comma
 * when there are several. Parse takes the text after the first '(' apart again, giving one
 * presentation per " OR " part. Clone returns a filter with cloned presentations in a list of its
 * own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest
{
    [Serializable]
    public class ParameterPresentationFilter : ITea2PlusParameterFilter
    {
        /// <summary>
        /// The list is created once and exposed as is through Presentations, so edits made through
        /// that property change this filter.
        /// </summary>
        private readonly List<ParameterPresentation> parameterPresentations = new List<ParameterPresentation>();

        /// <summary>
        /// Constructor which accepts an array of parameter presentations
        /// </summary>
        /// <param name="presentations"></param>
        public ParameterPresentationFilter(IEnumerable<ParameterPresentation> presentations)
        {
            parameterPresentations.AddRange(presentations);
        }

        public List<ParameterPresentation> Presentations
        {
            get { return parameterPresentations; }
        }

        object IFilter.Clone()
        {
            return Clone();
        }

        public ParameterPresentationFilter Clone()
        {
            // Clones every presentation and copies the results into a new list, so the source list
            // is never shared with the copy.
            return new ParameterPresentationFilter(parameterPresentations.Select(x => x.Clone()).ToArray());
        }

        public override string ToString()
        {
            int index = 0;
            StringBuilder result = new StringBuilder();
            bool hasBrackets = Presentations.Count > 1;
            foreach (var pres in Presentations)
            {
                if (index++ > 0)
                {
                    result.Append(" OR ");
                }

                string presString = pres.ToString();
                // Example: entries printing as P and Q,R give ParameterPresentationFilter(P OR
                // [Q,R]).
                if (hasBrackets && presString.Contains(','))
                {
                    result.Append(string.Format("[{0}]", presString));
                }
                else
                {
                    result.Append(presString);
                }
            }

            return string.Format("{0}({1})", GetType().Name, result);
        }

        public static IFilter Parse(string expressionString)
        {
            var index = expressionString.IndexOf('(');
            // Parts come from splitting on the exact text " OR ", and empty parts are dropped. An
            // input of "ParameterPresentationFilter()" therefore gives a filter with no
            // presentations.
            var expressions = expressionString.Substring(index + 1).TrimEnd(')').Split(new[] { " OR " },
                                                                                    StringSplitOptions.
                                                                                        RemoveEmptyEntries);

            var result = new List<ParameterPresentation>();
            foreach (var expression in expressions)
            {
                var pres = (PresentationFlags)0;
                if (expression.Contains(','))
                {
                    // A part such as "Q,R" is split on commas and each recognised name is ORed in.
                    // A name that TryParse rejects contributes zero and so changes nothing.
                    foreach (var subExpression in expression.Trim('[', ']').Split(','))
                    {
                        PresentationFlags presPlus;
                        Enum.TryParse(subExpression, true, out presPlus);
#pragma warning disable 675
                        pres |= presPlus;
#pragma warning restore 675
                    }
                }
                else
                {
                    Enum.TryParse(expression, true, out pres);
                }
                result.Add(new ParameterPresentation(pres));
            }

            return new ParameterPresentationFilter(result);
        }
    }
}
