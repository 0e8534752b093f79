/*
 * Where a Tea2 parameter lies in a node: in the ECU memory (ParameterStruct: area, address,
 * format...), or as a PID or PPID the node sends. A binding can be used to read the parameter
 * when it holds at least one of the three.
 */
using System;
using Torronix.ApciPlus.ApciWrapper.ApciDb;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class ParameterBinding : IParameterBinding
    {
        public ParameterBinding(string parameterCode, MidMswDst1Tuple midMswDst1Tuple, ParameterStruct parameterStruct, PIDStruct pidStruct, PPIDStruct ppidStruct)
        {
            ParameterCode = parameterCode;
            MidMswDst1Tuple = midMswDst1Tuple;
            ParameterStruct = parameterStruct;
            PidStruct = pidStruct;
            PpidStruct = ppidStruct;
        }

        public ParameterStruct ParameterStruct { get; }

        public PIDStruct PidStruct { get; }

        public PPIDStruct PpidStruct { get; }

        public MidMswDst1Tuple MidMswDst1Tuple { get; }

        public string ParameterCode { get; }

        public bool IsBindable()
        {
            return ParameterStruct != null || PidStruct != null || PpidStruct != null;
        }

        public object Clone()
        {
            return new ParameterBinding(ParameterCode, (MidMswDst1Tuple)MidMswDst1Tuple?.Clone(), ParameterStruct, PidStruct, PpidStruct);
        }

        public override string ToString()
        {
            if (PidStruct != null)
            {
                return string.Format("{0} (PID {1})", ParameterCode, PidStruct.sPIDNumber);
            }

            if (PpidStruct != null)
            {
                return string.Format("{0} (PPID {1})", ParameterCode, PpidStruct.sPPIDNumber);
            }

            return string.Format("{0} ({1})", ParameterCode, MidMswDst1Tuple);
        }
    }
}
