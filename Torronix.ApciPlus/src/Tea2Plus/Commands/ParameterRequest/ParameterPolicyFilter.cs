/*
 * Holds a list of parameter policies as a filter, writes it out as text and reads that text back.
 * ToString joins the policies with " OR " inside "ParameterPolicyFilter(...)". Parse splits such
 * text on " OR " and combines the comma-separated flag names in each part into one policy. Clone
 * copies every policy, so the copy and the source can be changed separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest
{
    [Serializable]
    public class ParameterPolicyFilter : ITea2PlusParameterFilter
    {
        /// <summary>
        /// Backing list for Policies. Readonly only fixes the reference, so callers can still add
        /// and remove policies through the property.
        /// </summary>
        private readonly List<ParameterPolicy> parameterPolicies = new List<ParameterPolicy>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public ParameterPolicyFilter()
        {
        }

        /// <summary>
        /// Constructor which accepts an array of policies
        /// </summary>
        /// <param name="policies"></param>
        public ParameterPolicyFilter(IEnumerable<ParameterPolicy> policies)
        {
            parameterPolicies.AddRange(policies);
        }

        public List<ParameterPolicy> Policies
        {
            get { return parameterPolicies; }
        }

        object IFilter.Clone()
        {
            return Clone();
        }

        public ParameterPolicyFilter Clone()
        {
            // Each policy is cloned before the new filter copies them into its own list, so the
            // source list is not shared with the copy.
            return new ParameterPolicyFilter(parameterPolicies.Select(x => x.Clone()).ToArray());
        }

        public override string ToString()
        {
            int index = 0;
            StringBuilder result = new StringBuilder();
            // Brackets are used only when there is more than one policy. Example: policies
            // printing as X and Y,Z give ParameterPolicyFilter(X OR [Y,Z]), while a lone Y,Z
            // prints as ParameterPolicyFilter(Y,Z).
            bool parenthesis = Policies.Count > 1;
            foreach (var srcPolicy in Policies)
            {
                if (index++ > 0)
                {
                    result.Append(" OR ");
                }

                string polString = srcPolicy.ToString();
                if (parenthesis && polString.Contains(','))
                {
                    result.Append(string.Format("[{0}]", polString));
                }
                else
                {
                    result.Append(polString);
                }
            }

            return string.Format("{0}({1})", GetType().Name, result);
        }

        public static IFilter Parse(string expressionString)
        {
            // With no '(' IndexOf returns -1, so Substring(0) keeps the whole text. TrimEnd
            // removes every trailing ')'. Example: "F(A OR B,C)" yields the expressions "A" and
            // "B,C".
            var index = expressionString.IndexOf('(');
            var expressions = expressionString.Substring(index + 1).TrimEnd(')').Split(new[] { " OR " },
                                                                                    StringSplitOptions.
                                                                                        RemoveEmptyEntries);

            var result = new List<ParameterPolicy>();
            foreach (var expression in expressions)
            {
                var policy = (PolicyFlags)0;
                if (expression.Contains(','))
                {
                    foreach (var subExpression in expression.Trim('[', ']').Split(','))
                    {
                        PolicyFlags polPlus;
                        // A name that TryParse does not recognise leaves polPlus at zero, so it
                        // adds no flag to the combined policy.
                        Enum.TryParse(subExpression, true, out polPlus);
#pragma warning disable 675
                        policy |= polPlus;
#pragma warning restore 675
                    }
                }
                else
                {
                    // On an unrecognised name TryParse sets policy to zero, so the entry becomes a
                    // policy with no flags rather than an error.
                    Enum.TryParse(expression, true, out policy);
                }
                result.Add(new ParameterPolicy(policy));
            }

            return new ParameterPolicyFilter(result);
        }
    }
}
