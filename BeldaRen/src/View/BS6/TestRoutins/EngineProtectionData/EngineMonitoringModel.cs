/*
 * Plain data containers for engine protection test data: the model groups fuel consumption rows
 * and engine protection rows, and each row holds serial number, ECU type, parameter ID and
 * description as strings.
 */
using System.Collections.Generic;

namespace BeldaRen.View.BS6.TestRoutins.EngineProtectionData
{
    public class EngineProtectionDataModel
    {

        /// <summary>
        /// Neither list is initialized here, so both are null until a caller or deserializer
        /// assigns them.
        /// </summary>
        public List<FuelConsData> FuelConsData { get; set; }
        public List<EngProtData> EngProtData { get; set; }

    }
    public class DOIDsMsw23476464C02
    {

        public string DOID { get; set; }
        public string Caption { get; set; }
    }
    public class FuelConsData
    {

        public string SN { get; set; }
        public string ECUType { get; set; }
        public string ParametersID { get; set; }
        public string Description { get; set; }
    }
    public class EngProtData
    {

        public string SN { get; set; }
        public string ECUType { get; set; }
        public string ParametersID { get; set; }
        public string Description { get; set; }
    }
}
