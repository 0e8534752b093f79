/*
 * Raised when the display condition of a parameter could not be evaluated; it carries the related
 * parameters that the condition was evaluated against.
 */
using System;

namespace Torronix.ApciPlus.Architecture.Entities
{
    [Serializable]
    public class DisplayConditionEvaluationException : Exception
    {
        public DisplayConditionEvaluationException(IRelatedParameterCollection relatedParameters, string message, Exception innerException)
            : base(message, innerException)
        {
            RelatedParameters = relatedParameters;
        }

        /// <summary>
        /// The related parameters of the context in which the evaluation failed.
        /// </summary>
        public IRelatedParameterCollection RelatedParameters { get; }
    }
}
