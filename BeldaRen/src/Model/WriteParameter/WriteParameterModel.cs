/*
 * Describes a parameter to be written. It holds the parameter code, the value with its unit, the
 * metadata giving data type, decimals, limits and internal-to-physical conversion texts, the
 * access mode and the nodes it comes from. MetaData1 nests a MetaData2, which nests a MetaData3,
 * each level repeating type, limit and unit fields. ParameterModel groups lists under the EMS,
 * IECU and TGW2 keys.
 */
using System.Collections.Generic;

namespace BeldaRen.Model.WriteParameter
{
    public class WriteParameterModel
    {
        public string ParameterCode { get; set; }
        public List<object> ParameterGroup { get; set; }
        public Value1 Value { get; set; }
        public MetaData1 MetaData { get; set; }
        public int AccessMode { get; set; }
        public List<SourceNode> SourceNodes { get; set; }
    }

    public class Value1
    {
        /// <summary>
        /// Typed object, so a number, string or nested JSON value all land here. The caller must
        /// check the runtime type before using it.
        /// </summary>
        public object Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class Elements
    {
        public string __invalid_name__0 { get; set; }
        public string __invalid_name__1 { get; set; }
    }

    public class MetaData2
    {
        public string DataType { get; set; }
        public int NumberOfDecimals { get; set; }
        /// <summary>
        /// MinValue and MaxValue are int here but double in MetaData1, so limits read at this level
        /// hold only whole numbers.
        /// </summary>
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public string Unit { get; set; }
        public string InternalToPhys { get; set; }
        public string PhysToInternal { get; set; }
        public int? Length { get; set; }
        public string AxisParameter { get; set; }
        public MetaData3 MetaData { get; set; }
    }

    public class MetaData1
    {
        public string DataType { get; set; }
        public int NumberOfDecimals { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public string Unit { get; set; }
        public string InternalToPhys { get; set; }
        public string PhysToInternal { get; set; }
        public Elements Elements { get; set; }
        public string Encoding { get; set; }
        public int? DataSize { get; set; }
        public int? Length { get; set; }
        public string AxisParameter { get; set; }
        public MetaData2 MetaData { get; set; }
    }
    /// <summary>
    /// Same five fields as NodeId in the vehicle node model, so a node identity can be copied
    /// across field by field.
    /// </summary>
    public class SourceNode
    {
        public int Protocol { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public string Position { get; set; }
        public string Id { get; set; }
    }

    //Parameter Model

    public class ParameterModel
    {
        public List<EMS> EMS { get; set; }
        public List<IECU> IECU { get; set; }
        /// <summary>
        /// The JSON key matched is TGW2, not the element type's name.
        /// </summary>
        public List<TGW> TGW2 { get; set; }
    }
}
