/*
 * Display text for one parameter code: its caption and description.
 */
using Torronix.ApciPlus.ApciWrapper.ApciDb;

namespace Torronix.ApciPlus.Tea2
{
    public interface ITea2ParameterPresentation
    {
        string Caption { get; }
        string Description { get; }
        string ParameterCode { get; }
    } 
}
