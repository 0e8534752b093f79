/*
 * Parameter with settable raw bytes, their data layout and a binding. SourceNodesAndBindings maps
 * node IDs to bindings through this library's own IReadOnlyDictionary, since
 * System.Collections.Generic is not imported here.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IParameterEx : IParameter
    {
        Byte[] RawData { get; set; }
        DataLayout RawDataLayout { get; }
        IParameterBinding ParameterBinding { get; }
		IReadOnlyDictionary<ITea2PlusNodeId, IParameterBinding> SourceNodesAndBindings { get; }
	}
}
