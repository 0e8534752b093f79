/*
 * Parameter type is one of address, PID or PPID; parameter data pairs that read-only type with
 * settable binding, caption and description.
 */
using Torronix.ApciPlus.ApciWrapper.ApciDb;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public enum ParameterType
    {
        AddressParameter,
        Pid,
        Ppid
    }
    
    public interface IParameterData
    {
        IParameterBinding ParameterBinding { get; set; }
        string Caption { get; set; }
        string Description { get; set; }
        ParameterType ParameterType { get; }
    }
}
