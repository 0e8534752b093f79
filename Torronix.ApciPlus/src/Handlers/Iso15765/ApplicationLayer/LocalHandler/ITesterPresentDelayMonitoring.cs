/*
 * Builds the exception for a tester-present delay on a given AI, wrapping a supplied inner
 * exception.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    using Torronix.ApciPlus.Utilities;
    using Torronix.ApciPlus.Error;

    internal interface ITesterPresentDelayMonitoring
    {
        System.Exception GetTesterPresentDelayException(AI ai, System.Exception innerException);
    }
}
