/*
 * Links a parameter code and MID/MSW/DS1 tuple to parameter, PID and PPID structures; Clone
 * returns object, so callers must cast.
 */
using Torronix.ApciPlus.ApciWrapper.ApciDb;

namespace Torronix.ApciPlus.Tea2
{
    public interface IParameterBinding
    {
        ParameterStruct ParameterStruct { get; }
        PIDStruct PidStruct { get; }
        PPIDStruct PpidStruct { get; }

        MidMswDst1Tuple MidMswDst1Tuple { get; }
        string ParameterCode { get; }

        bool IsBindable();

        object Clone();
    }

}
