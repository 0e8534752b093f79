/*
 * The answer to a parameter properties search: per MID the data of each parameter found, by
 * parameter code, and the errors met.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    [Serializable]
    public class ParameterPropertiesData : IParameterPropertiesData
    {
        public ParameterPropertiesData()
        {
            Errors = new List<Exception>();
            ParameterProperties = new Dictionary<byte, Dictionary<string, IParameterData>>();
        }

        public IList<Exception> Errors { get; set; }

        public Dictionary<byte, Dictionary<string, IParameterData>> ParameterProperties { get; set; }
    }
}
