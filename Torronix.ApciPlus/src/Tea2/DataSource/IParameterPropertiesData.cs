/*
 * Collects errors and parameter data grouped first by a byte key, then by string code.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IParameterPropertiesData
    {
        IList<System.Exception> Errors { get; }
        Dictionary<byte, Dictionary<string, IParameterData>> ParameterProperties { get; }
    }
}
