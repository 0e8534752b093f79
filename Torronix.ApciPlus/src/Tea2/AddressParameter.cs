/*
 * A Tea2 parameter that lies in the ECU memory (bound by a ParameterStruct) rather than being sent
 * as a PID or PPID; its level is the access level of the parameter in the ECU.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class AddressParameter : Tea2Parameter
    {
        public AddressParameter(string code, ParameterBinding parameterBinding, IValueRecord value, string caption, string description, AccessModeType accessMode)
            : base(code, parameterBinding, value, caption, description, accessMode)
        {
        }

        public byte Level => ParameterBinding.ParameterStruct.bLevel;
    }
}
