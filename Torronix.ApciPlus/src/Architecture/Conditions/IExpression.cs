/*
 * Evaluates an expression against an evaluation context, optionally with an error-export flag.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public interface IExpression
    {
        object Evaluate(IEvaluationContext context);
        object Evaluate(IEvaluationContext context, bool exportError);
    }
}
