/*
 * Exposes one WaitToContinue method for callers to wait on before proceeding.
 */
namespace Torronix.ApciPlus.Utilities
{
    internal interface IExecutionControl
    {
        void WaitToContinue();
    }
}
