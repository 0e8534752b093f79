/*
 * Stores variables added through Add, reads and sets them by name, and can be cloned as a whole.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public interface IEvaluationContext
    {
        void Add(IContextVariable var);
        object GetValue(string variable);
        bool SetValue(string variable, object value);
        object Clone();
    }
}
