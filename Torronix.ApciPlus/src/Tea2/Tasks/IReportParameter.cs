/*
 * Collects Tea2 parameters, either alone or paired with a fingerprint.
 */
namespace Torronix.ApciPlus.Tea2.Tasks
{
    internal interface IReportParameter
    {
        void Add(Tea2Parameter parameter);
        void Add(Tea2Parameter parameter, Fingerprint fingerprint);
    }
}
